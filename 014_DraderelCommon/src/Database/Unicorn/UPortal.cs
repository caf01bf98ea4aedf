/*
 * Stores the article data handed to a portal, one row per EAN and marketplace, in tPortal, and
 * drives the hand-over. Save updates the portal id and name of an existing row, or creates a full
 * row with Sync false through Insert. SyncAll later sends each row whose Sync is false to a
 * caller-given function as a string dictionary, and stores that function's answer as the new Sync
 * flag. A row thus stays pending until the function returns true for it.
 */
#pragma warning disable 1591
namespace Draderel.Common.Database.Unicorn
{
    using System;
    using System.Collections.Generic;

    using Interface;

    using Utils;
    using Draderel.Utils;

    public sealed class UPortal : UnicornTable
    {
        /// <summary>
        /// The callback gets one row at a time. Returning true marks the row done; returning false
        /// or throwing leaves it pending for the next call.
        /// </summary>
        public static void SyncAll(DatabaseConnector unicorn, Func<Dictionary<string, string>, bool> sync)
        {
            var todo = unicorn.Select<UPortal>().Where(Columns.Sync, false).Execute();
            foreach (var uPortal in todo)
            {
                // The keys are fixed strings that the callback reads; renaming one changes what it
                // receives.
                var row = new Dictionary<string, string>
                    {
                        { "ean", uPortal.EAN },
                        { "marketplace", uPortal.Marketplace },
                        { "PortalID", uPortal.PortalID },
                        { "PortalName", uPortal.PortalName },
                        { "mpn", uPortal.MPN },
                        { "hersteller", uPortal.Hersteller },
                        { "artnr", uPortal.ArtNr },
                        { "artikelname", uPortal.Artikelname },
                        { "kategorie", uPortal.Kategorie },
                        { "suchbegriffe", uPortal.Suchbegriffe }
                    };

                try
                {
                    uPortal.Sync = sync(row);
                }
                catch
                {
                    uPortal.Sync = false;
                }
                // Saved after success and failure alike, so each row's flag reflects its latest
                // attempt.
                unicorn.Save(uPortal);
            }
        }

        /// <summary>
        /// Upsert keyed on EAN plus marketplace. An existing row only gets the new portal id and
        /// name; its article fields and Sync flag stay as stored.
        /// </summary>
        public static void Save(DatabaseConnector unicorn, string marketplace, Artikel artikel, string portal, string portalName)
        {
            var portalEntry = unicorn.Select<UPortal>().Where(Columns.EAN, artikel.Ean).Where(Columns.Marketplace, marketplace).ExecuteFirst();
            if (portalEntry == null)
            {
                Insert(unicorn, marketplace, artikel, portal, portalName);
                return;
            }
            portalEntry.PortalID = portal;
            portalEntry.PortalName = portalName;
            unicorn.Save(portalEntry);
        }

        public static void Insert(DatabaseConnector unicorn, string marketplace, Artikel artikel, string portal, string portalName)
        {
            var suchbegriffe = new List<string>();
            var kategorien = new List<string>();
            // Splits the search terms at spaces, commas and semicolons, drops empty pieces and
            // trims the rest. For example, "red, blue;green" splits into "red", "", "blue",
            // "green" and is stored as "red, blue, green".
            foreach (var suchbegriff in artikel.Suchbegriffe.Split(new[] { ' ', ',', ';' }))
            {
                if (suchbegriff.HasContent())
                {
                    suchbegriffe.Add(suchbegriff.Trim());
                }
            }
            foreach (var kategorie in artikel.Kategorien)
            {
                if (kategorie.HasContent())
                {
                    // Only the category's trimmed name is kept.
                    kategorien.Add(kategorie.Name.Trim());
                }
            }

            // New rows start with Sync false so that SyncAll picks them up. A missing manufacturer
            // gives a null Hersteller, and empty term or category lists store null rather than an
            // empty string.
            var uPortal = new UPortal
                              {
                                  EAN = artikel.Ean,
                                  Sync = false,
                                  Marketplace = marketplace,
                                  PortalID = portal,
                                  PortalName = portalName,
                                  MPN = artikel.Mpn,
                                  Hersteller = artikel.Hersteller?.Name,
                                  ArtNr = artikel.ArtikelNummer,
                                  Artikelname = artikel.Name,
                                  Kategorie = kategorien.Count > 0 ? kategorien.Implode(", ", false) : null,
                                  Suchbegriffe = suchbegriffe.Count > 0 ? suchbegriffe.Implode(", ", false) : null
                              };
            unicorn.Save(uPortal);
        }

        public enum Columns
        {
            ID,

            EAN,

            Sync,

            Marketplace,

            PortalID,

            PortalName,

            MPN,

            Hersteller,

            ArtNr,

            Artikelname,

            Kategorie,

            Suchbegriffe
        }

        public UPortal() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tPortal";
            }
        }

        private string EAN
        {
            get
            {
                return (string)this[(int)Columns.EAN];
            }

            set
            {
                this[(int)Columns.EAN] = value;
            }
        }

        /// <summary>
        /// Write-only: rows are selected by this column, but its value is never read back here.
        /// </summary>
        private bool Sync
        {
            set
            {
                this[(int)Columns.Sync] = value;
            }
        }

        private string Marketplace
        {
            get
            {
                return (string)this[(int)Columns.Marketplace];
            }

            set
            {
                this[(int)Columns.Marketplace] = value;
            }
        }

        private string PortalID
        {
            get
            {
                return (string)this[(int)Columns.PortalID];
            }

            set
            {
                this[(int)Columns.PortalID] = value;
            }
        }

        private string PortalName
        {
            get
            {
                return (string)this[(int)Columns.PortalName];
            }

            set
            {
                this[(int)Columns.PortalName] = value;
            }
        }

        private string MPN
        {
            get
            {
                return (string)this[(int)Columns.MPN];
            }

            set
            {
                this[(int)Columns.MPN] = value;
            }
        }

        private string Hersteller
        {
            get
            {
                return (string)this[(int)Columns.Hersteller];
            }

            set
            {
                this[(int)Columns.Hersteller] = value;
            }
        }

        private string ArtNr
        {
            get
            {
                return (string)this[(int)Columns.ArtNr];
            }

            set
            {
                this[(int)Columns.ArtNr] = value;
            }
        }

        private string Artikelname
        {
            get
            {
                return (string)this[(int)Columns.Artikelname];
            }

            set
            {
                this[(int)Columns.Artikelname] = value;
            }
        }

        private string Kategorie
        {
            get
            {
                return (string)this[(int)Columns.Kategorie];
            }

            set
            {
                this[(int)Columns.Kategorie] = value;
            }
        }

        private string Suchbegriffe
        {
            get
            {
                return (string)this[(int)Columns.Suchbegriffe];
            }

            set
            {
                this[(int)Columns.Suchbegriffe] = value;
            }
        }

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.EAN, "kEAN");
            this.RegisterColumn((int)Columns.Sync, "bSync");
            this.RegisterColumn((int)Columns.Marketplace, "cMarketplace");
            this.RegisterColumn((int)Columns.PortalID, "cPortalID");
            this.RegisterColumn((int)Columns.PortalName, "cPortalName");
            this.RegisterColumn((int)Columns.MPN, "cMPN");
            this.RegisterColumn((int)Columns.Hersteller, "cHersteller");
            this.RegisterColumn((int)Columns.ArtNr, "cArtNr");
            this.RegisterColumn((int)Columns.Artikelname, "cArtikelname");
            this.RegisterColumn((int)Columns.Kategorie, "cKategorie");
            this.RegisterColumn((int)Columns.Suchbegriffe, "cSuchbegriffe");
        }
    }
}
