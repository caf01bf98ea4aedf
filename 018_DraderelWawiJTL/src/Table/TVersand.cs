/*
 * Maps rows of the tVersand shipment table and turns them into VersandInfo objects that carry a
 * carrier name and a tracking URL. Save writes the tracking number, weight and dispatch date back
 * onto an existing row. GetNonTrackingIdBestellVersandInfos reads rows with an empty ident code
 * and resolves each row's delivery note, with its articles, and its order through two dictionaries
 * that live for one call. It keeps only shipments that UVersand.Contains does not already report
 * for the shop. ToVersandInfo(wawi, ...) builds the base info, tries carrier sources in a fixed
 * order, and uses CreateUrl to fill the placeholders of a tracking URL template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Procedures;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The versand table object.</summary>
    public sealed class TVersand : WawiTable
    {
        /// <summary>Initializes a new instance of the <see cref="TVersand"/> class.</summary>
        public TVersand()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tVersand";

        /// <summary>Gets or sets the lieferschein.</summary>
        public int Lieferschein
        {
            get => GetInt32((int)Columns.Lieferschein);
            set => this[(int)Columns.Lieferschein] = value;
        }

        /// <summary>Gets or sets the benutzer.</summary>
        public int Benutzer
        {
            get => GetInt32((int)Columns.Benutzer);
            set => this[(int)Columns.Benutzer] = value;
        }

        /// <summary>Gets or sets the logistik.</summary>
        public int Logistik
        {
            get => GetInt32((int)Columns.Logistik);
            set => this[(int)Columns.Logistik] = value;
        }

        /// <summary>Gets or sets the ident code.</summary>
        public string IdentCode
        {
            // Carriage returns and line feeds are removed on read, so a scanned code with a
            // trailing line break comes back without it. A null value stays null through the ?.
            // operator, and the stored value itself is left as it is.
            get => ((string)this[(int)Columns.IdentCode])?.Replace("\r", string.Empty).Replace("\n", string.Empty);
            set => this[(int)Columns.IdentCode] = value;
        }

        /// <summary>Gets or sets the erstellt.</summary>
        public DateTime? Erstellt
        {
            get => (DateTime?)this[(int)Columns.Erstellt];
            set => this[(int)Columns.Erstellt] = value;
        }

        /// <summary>Gets or sets the hinweis.</summary>
        public string Hinweis
        {
            get => (string)this[(int)Columns.Hinweis];
            set => this[(int)Columns.Hinweis] = value;
        }

        /// <summary>Gets or sets the gewicht.</summary>
        public decimal Gewicht
        {
            get => GetDecimal((int)Columns.Gewicht);
            set => this[(int)Columns.Gewicht] = value;
        }

        /// <summary>Gets or sets the VersandArt id.</summary>
        public int VersandArt
        {
            get => GetInt32((int)Columns.VersandArt);
            set => this[(int)Columns.VersandArt] = value;
        }

        /// <summary>Gets or sets the logistiker.</summary>
        public string Logistiker
        {
            get => (string)this[(int)Columns.Logistiker];
            set => this[(int)Columns.Logistiker] = value;
        }

        /// <summary>Gets or sets the fulfillment center.</summary>
        public string FulfillmentCenter
        {
            get => (string)this[(int)Columns.FulfillmentCenter];
            set => this[(int)Columns.FulfillmentCenter] = value;
        }

        /// <summary>Gets or sets the ankunftszeit.</summary>
        public DateTime? Ankunftszeit
        {
            get => (DateTime?)this[(int)Columns.Ankunftszeit];
            set => this[(int)Columns.Ankunftszeit] = value;
        }

        /// <summary>Gets or sets the verpack zeit sek.</summary>
        public int VerpackZeitSek
        {
            get => GetInt32((int)Columns.VerpackZeitSek);
            set => this[(int)Columns.VerpackZeitSek] = value;
        }

        /// <summary>Gets or sets the versendet.</summary>
        public DateTime? Versendet
        {
            get => (DateTime?)this[(int)Columns.Versendet];
            set => this[(int)Columns.Versendet] = value;
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            RegisterColumn((int)Columns.ID, "kVersand"); // PK
            // Each enum value is the index the properties above read and write. A new column
            // therefore needs an enum member, a property and a registration here, placed at its
            // position in the table.
            RegisterColumn((int)Columns.Lieferschein, "kLieferschein");
            RegisterColumn((int)Columns.Benutzer, "kBenutzer");
            RegisterColumn((int)Columns.Logistik, "kLogistik");
            RegisterColumn((int)Columns.IdentCode, "cIdentCode");
            RegisterColumn((int)Columns.Erstellt, "dErstellt");
            RegisterColumn((int)Columns.Hinweis, "cHinweis");
            RegisterColumn((int)Columns.Gewicht, "fGewicht");
            RegisterColumn((int)Columns.VersandArt, "kVersandArt");
            RegisterColumn((int)Columns.Logistiker, "cLogistiker");
            RegisterColumn((int)Columns.FulfillmentCenter, "cFulfillmentCenter");
            RegisterColumn((int)Columns.Ankunftszeit, "dAnkunftszeit");
            RegisterColumn((int)Columns.VerpackZeitSek, "nVerpackZeitSek");
            RegisterColumn((int)Columns.Versendet, "dVersendet");
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The id.</summary>
            // ReSharper disable once UnusedMember.Global
            ID,

            /// <summary>The lieferschein.</summary>
            Lieferschein,

            /// <summary>The benutzer.</summary>
            Benutzer,

            /// <summary>The logistik.</summary>
            Logistik,

            /// <summary>The ident code.</summary>
            IdentCode,

            /// <summary>The erstellt.</summary>
            Erstellt,

            /// <summary>The hinweis.</summary>
            Hinweis,

            /// <summary>The gewicht.</summary>
            Gewicht,

            /// <summary>The versand art.</summary>
            VersandArt,

            /// <summary>The logistiker.</summary>
            Logistiker,

            /// <summary>The FulfillmentCenter.</summary>
            FulfillmentCenter,

            /// <summary>The Ankunftszeit.</summary>
            Ankunftszeit,

            /// <summary>The VerpackZeitSek.</summary>
            VerpackZeitSek,

            /// <summary>The Versendet.</summary>
            Versendet,
            /// <summary>
            /// Alias with the same value as ID, so both names address the kVersand column.
            /// </summary>
            kVersand = ID
        }

        /// <summary>Saves the specified information.</summary>
        /// <param name="wawi">The Wawi.</param>
        /// <param name="info">The information.</param>
        public static void Save(DatabaseConnector wawi, VersandInfo info)
        {
            // The row is found by the info's WawiId, which ToVersandInfo fills from this table's
            // Id.
            TVersand versand = wawi.Select<TVersand>()
                .Where(Columns.ID, info.WawiId)
                .ExecuteFirst();

            // When no row has that id, nothing is written and no error is raised.
            if (versand != null)
            {
                // Only these three properties are taken from the info; the other properties of the
                // loaded row are left as they were read.
                versand.IdentCode = info.TrackingNummer;
                versand.Gewicht = info.Gewicht;
                versand.Versendet = info.Versanddatum;

                wawi.Save(versand);
            }
        }

        /// <summary>Gets the bestell versand infos whose ident code is empty.</summary>
        /// <param name="wawi"> The wawi.</param>
        /// <param name="unicorn"> The unicorn.</param>
        /// <param name="shop">The shop.</param>
        /// <param name="steuerRelevantesLand"> The steuer relevantes land.</param>
        /// <returns>The bestell versand infos.</returns>
        public static List<BestellVersandInfo> GetNonTrackingIdBestellVersandInfos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Land steuerRelevantesLand)
        {
            // The two Where calls join their string arguments into a parenthesised IS NULL OR
            // empty test on cIdentCode, so only shipments without a tracking code are read.
            var tVersands = wawi.Select<TVersand>()
                .Where("AND (", Columns.IdentCode, "IS NULL", string.Empty)
                .Where("OR", Columns.IdentCode, "=", string.Empty, ")")
                .Execute();

            // Both dictionaries live only for this call. They keep a delivery note or an order
            // that several shipments share from being built more than once.
            var lieferscheinVersandInfos = new Dictionary<long, LieferscheinVersandInfo>();
            var bestellVersandInfos = new Dictionary<long, BestellVersandInfo>();
            foreach (var tVersand in tVersands)
            {
                // A null result skips the shipment; otherwise the note carries its articles from
                // the first visit.
                var lieferschein = GetLieferscheinVersandInfo(wawi, unicorn, shop, tVersand, lieferscheinVersandInfos, steuerRelevantesLand);

                if (lieferschein != null)
                {
                    var bestellVersandInfo = GetBestellVersandInfo(wawi, bestellVersandInfos, tVersand);

                    if (bestellVersandInfo != null)
                    {
                        // Postal code for the #PLZ# placeholder when no address is found. An order
                        // with neither Lieferanschrift nor Kunde keeps "99999", while bestellId
                        // still takes the order's WawiId.
                        var plz = "99999";
                        var bestellung = bestellVersandInfo.Bestellung;

                        // Stays 0 when the order is null; ToVersandInfo then reads order 0 if the
                        // shipment has no shipping method.
                        long bestellId = 0;
                        if (bestellung != null)
                        {
                            // The delivery address is preferred, and the customer's address is the
                            // fallback.
                            var anschrift = bestellung.Lieferanschrift ?? bestellung.Kunde;
                            if (anschrift != null)
                            {
                                var adresse = anschrift.Adresse;
                                if (adresse != null)
                                {
                                    plz = adresse.PLZ;
                                }
                            }

                            bestellId = bestellung.WawiId;
                        }

                        var versandInfo = tVersand.ToVersandInfo(wawi, plz, bestellId, shop);
                        // Shipments that UVersand.Contains already reports for this shop and order
                        // are skipped, so the note's VersandInfos list grows only with new ones.
                        if (!UVersand.Contains(unicorn, shop, bestellVersandInfo.Bestellung, versandInfo))
                        {
                            lieferschein.VersandInfos.Add(versandInfo);

                            // A delivery note with several new shipments is put into the list once.
                            if (!bestellVersandInfo.LieferscheinVersandInfos.Contains(lieferschein))
                                bestellVersandInfo.LieferscheinVersandInfos.Add(lieferschein);
                        }
                    }
                }
            }

            // Every order reached through a delivery note is already in the dictionary before the
            // Contains check, so orders with no new shipment can come back with an empty
            // LieferscheinVersandInfos list.
            return bestellVersandInfos.Values.ToList();
        }

        /// <summary>Gets the lieferschein.</summary>
        /// <param name="wawi">The Wawi.</param>
        /// <param name="unicorn">The unicorn.</param>
        /// <param name="shop">The shop.</param>
        /// <param name="tVersand">The versand.</param>
        /// <param name="lieferscheinVersandInfos">The lieferscheins.</param>
        /// <param name="steuerRelevantesLand"> The steuer relevantes land.</param>
        /// <returns>The lieferschein.</returns>
        private static LieferscheinVersandInfo GetLieferscheinVersandInfo(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TVersand tVersand, Dictionary<long, LieferscheinVersandInfo> lieferscheinVersandInfos, Land steuerRelevantesLand)
        {
            // The lookup uses the shipment's delivery note id. A hit returns at once, because that
            // note's articles were appended on its first visit.
            var lieferscheinVersandInfo = lieferscheinVersandInfos.Get(tVersand.Lieferschein, (LieferscheinVersandInfo)null); // speed up

            if (lieferscheinVersandInfo != null)
            {
                return lieferscheinVersandInfo;
            }

            if (lieferscheinVersandInfo == null)
            {
                // On a miss the note row is read and converted, then cached under its WawiId so
                // that the next shipment of the same note takes the early return.
                var tLieferschein = wawi.Select<TLieferschein>()
                    .Where(TLieferschein.Columns.ID, tVersand.Lieferschein)
                    .ExecuteFirst();

                if (tLieferschein != null)
                {
                    lieferscheinVersandInfo = tLieferschein.ToLieferscheinVersandInfo();
                    lieferscheinVersandInfos[lieferscheinVersandInfo.WawiId] = lieferscheinVersandInfo; // speed up
                }
            }

            // Positions are read and appended only when the note was not already cached.
            var tLieferscheinPos = wawi.Select<TLieferscheinPos>()
                .Where(TLieferscheinPos.Columns.Lieferschein, tVersand.Lieferschein)
                .Execute();

            // Each position leads to its order position and then to its article. A position whose
            // order position or article row is missing adds nothing.
            foreach (var pos in tLieferscheinPos)
            {
                var tBestellpos = wawi.Select<TBestellpos>()
                    .Where(TBestellpos.Columns.ID, pos.BestellPos)
                    .ExecuteFirst();

                if (tBestellpos != null)
                {
                    var tArtikel = wawi.Select<NewTable.TArtikel>()
                        .Where(NewTable.TArtikel.Columns.ID, tBestellpos.Artikel_kArtikel)
                        .ExecuteFirst();

                    if (tArtikel != null)
                    {
                        // A minimal article is built with empty language and feature lists; its
                        // quantity is set from the note position right after.
                        var artikel = tArtikel.CreateMinimumArtikel(wawi, unicorn, shop, new List<Sprache>(), new List<Common.Enums.Features>(), 1, steuerRelevantesLand);

                        // The cast drops any fraction, so a position quantity of 2.5 becomes 2.
                        artikel.Menge = (long)pos.Anzahl;

                        lieferscheinVersandInfo.Artikel.Add(artikel);
                    }
                }
            }

            return lieferscheinVersandInfo;
        }

        /// <summary>Gets the bestellung.</summary>
        /// <param name="wawi">The wawi.</param>
        /// <param name="bestellVersandInfos">The bestellung.</param>
        /// <param name="tVersand">The t versand.</param>
        /// <returns>The bestellung.</returns>
        private static BestellVersandInfo GetBestellVersandInfo(DatabaseConnector wawi, Dictionary<long, BestellVersandInfo> bestellVersandInfos, TVersand tVersand)
        {
            // The cache is looked up and stored by the order id.
            BestellVersandInfo bestellVersandInfo = null;

            // The note and order rows are read on every call. When the order is cached, only the
            // ToBestellung conversion is skipped.
            if (bestellVersandInfo == null)
            {
                var tLieferschein = wawi.Select<TLieferschein>()
                .Where(TLieferschein.Columns.ID, tVersand.Lieferschein)
                .ExecuteFirst();

                if (tLieferschein != null)
                {
                    var tBestellung = wawi.Select<TBestellung>()
                        .Where(TBestellung.Columns.ID, tLieferschein.Bestellung)
                        .ExecuteFirst();

                    if (tBestellung != null)
                    {
                        bestellVersandInfo = bestellVersandInfos.Get(tBestellung.Id, (BestellVersandInfo)null); // speed up
                        if (bestellVersandInfo == null)
                        {
                            // ToBestellung runs once per order per call; later shipments of the
                            // same order reuse this object and add their notes to it.
                            bestellVersandInfo = new BestellVersandInfo(tBestellung.ToBestellung(wawi));
                            bestellVersandInfos[tBestellung.Id] = bestellVersandInfo; // speed up
                        }
                    }
                }
            }

            return bestellVersandInfo;
        }

        /// <summary>To versand info.</summary>
        /// <returns>The versand info.</returns>
        public VersandInfo ToVersandInfo()
        {
            var versandInfo = new VersandInfo();

            versandInfo.WawiId = Id;
            // A code equal to "NO TRACKING ID" in any letter case, such as "no tracking id", gives
            // an empty tracking number. Null or other codes pass through unchanged.
            versandInfo.TrackingNummer = IdentCode.HasContent() && IdentCode.ToUpper().Equals("NO TRACKING ID") ? string.Empty : IdentCode;
            versandInfo.Gewicht = Gewicht;
            versandInfo.Versanddatum = Versendet;
            versandInfo.Hinweis = Hinweis;

            return versandInfo;
        }

        /// <summary>To versand info.</summary>
        /// <param name="wawi">The wawi.</param>
        /// <param name="plz">The PLZ.</param>
        /// <param name="bestellId">The bestell id.</param>
        /// <param name="shop">The shop.</param>
        /// <returns>The versand info.</returns>
        public VersandInfo ToVersandInfo(DatabaseConnector wawi, string plz, long bestellId, UShop shop)
        {
            // The base fields are set before the try, so the caller gets them even when every
            // carrier lookup below fails.
            var versandInfo = this.ToVersandInfo();

            try
            {
                // Logistik versandArtInfo gathering

                TLogistik logistik = null;
                // A Logistik id of 0 or less means there is no logistics row. A failing read is
                // swallowed and treated like a missing row.
                if (Logistik > 0)
                {
                    try
                    {
                        logistik = wawi.Select<TLogistik>()
                               .Where(TLogistik.Columns.ID, Logistik)
                               .ExecuteFirst();
                    }
                    catch
                    {
                    }
                }

                if (logistik != null)
                {
                    versandInfo.Versanddienstleister = logistik.Name;

                    // With no URL on the logistics row, the URL of the shop's carrier of the same
                    // name is put on the loaded row object. This is used for the tracking URL
                    // below and is not saved here.
                    if (!logistik.URL.HasContent())
                    {
                        var logistiker = LogistikerUtils.GetLogistiker(shop, logistik.Name);
                        if (logistiker != null)
                        {
                            logistik.URL = logistiker.TrackingUrl;
                        }
                    }

                    versandInfo.TrackingUrl = CreateUrl(logistik.URL, IdentCode, plz, Erstellt);
                }
                else if (Logistiker.HasContent())
                {
                    // Second source: the free-text Logistiker column, used only when no logistics
                    // row was found.
                    var carrier = LogistikerUtils.GetLogistiker(shop, Logistiker);

                    if (carrier != null)
                    {
                        versandInfo.Versanddienstleister = carrier.Name;
                        versandInfo.TrackingUrl = CreateUrl(carrier.TrackingUrl, IdentCode, plz, Erstellt);
                    }
                }

                // VersandArt versandArtInfo gathering

                #region Versandart

                if (this.VersandArt == 0)
                {
                    try
                    {
                        // With shipping method 0, the method is taken from the order. The Wawi
                        // version decides whether the old or the new order table is read. The
                        // result is written into this row's VersandArt property, which the lookup
                        // below uses.
                        var wawiVersion = TVersion.GetVersion(wawi, shop);

                        if (wawiVersion < JtlConnector.MinVersion)
                        {
                            var bestellung = wawi.Select<TBestellung>()
                               .Where(TBestellung.Columns.ID, bestellId)
                               .ExecuteFirst();

                            if (bestellung != null)
                            {
                                VersandArt = Convert.ToInt32(bestellung.VersandArt_kVersandArt);
                            }
                        }
                        else
                        {
                            var bestellung = wawi.Select<NewTable.TBestellung>()
                               .Where(NewTable.TBestellung.Columns.ID, bestellId)
                               .ExecuteFirst();

                            if (bestellung != null)
                            {
                                VersandArt = Convert.ToInt32(bestellung.VersandArt_kVersandArt);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is logged, and the method goes on with VersandArt
                        // unchanged.
                        Log.Warning(ex);
                    }
                }

                // If VersandArt is still 0, this searches for id 0, and the fields below stay
                // unset when no row matches.
                var versandArtInfo = wawi.Select<TVersandart>()
                    .Where(TVersandart.Columns.ID, this.VersandArt)
                    .ExecuteFirst();

                // This text is used only in the warning at the end.
                var versandArt = "unknown";

                if (versandArtInfo != null)
                {
                    versandArt = versandArtInfo.Name;
                    versandInfo.Express = versandArtInfo.Express;
                    versandInfo.VerwiegePflicht = versandArtInfo.VerwiegePflicht;
                    // True only when the column has a value above 0; for example 1 gives true,
                    // while null or 0 give false.
                    versandInfo.TrackingIDPflicht = versandArtInfo.TrackingIDEingabePflicht.HasValue && Convert.ToInt32(versandArtInfo.TrackingIDEingabePflicht) > 0;

                    #region Versanddienstleister

                    // Third source: the shipping method's name, tried only when the earlier steps
                    // set no carrier.
                    if (!versandInfo.Versanddienstleister.HasContent())
                    {
                        var versandartLogistiker = LogistikerUtils.GetLogistiker(shop, versandArtInfo.Name);
                        if (versandartLogistiker != null)
                        {
                            versandInfo.Versanddienstleister = versandartLogistiker.Name;
                            versandInfo.TrackingUrl = CreateUrl(versandartLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                        }

                        // This block runs even when the name match above found a carrier. The
                        // Versanddienstleister check inside it keeps that result from being
                        // overwritten.
                        var wawiVersion = TVersion.GetVersion(wawi, shop);

                        if (wawiVersion >= JtlConnector.MinVersion)
                        {
                            var versandart = wawi.Select<NewTable.TVersandart>()
                            .Where(NewTable.TVersandart.Columns.ID, this.VersandArt)
                            .ExecuteFirst();

                            if (versandart != null && !versandInfo.Versanddienstleister.HasContent())
                            {
                                // The Amazon carrier code, the eBay carrier code and the tracking
                                // URL template are tried in that order, each only while no carrier
                                // is set, so the first match wins.
                                var amazonLogistiker = LogistikerUtils.GetLogistiker(shop, versandart.AmazonCarrierCode);
                                if (amazonLogistiker != null)
                                {
                                    versandInfo.Versanddienstleister = amazonLogistiker.Name;
                                    versandInfo.TrackingUrl = CreateUrl(amazonLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                                }

                                if (!versandInfo.Versanddienstleister.HasContent())
                                {
                                    var ebayLogistiker = LogistikerUtils.GetLogistiker(shop, versandart.EbayCarrierCode);
                                    if (ebayLogistiker != null)
                                    {
                                        versandInfo.Versanddienstleister = ebayLogistiker.Name;
                                        versandInfo.TrackingUrl = CreateUrl(ebayLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                                    }

                                    if (!versandInfo.Versanddienstleister.HasContent())
                                    {
                                        var templateLogistiker = LogistikerUtils.GetLogistiker(shop, versandart.TrackingUrlTemplate);
                                        if (templateLogistiker != null)
                                        {
                                            versandInfo.Versanddienstleister = templateLogistiker.Name;
                                            versandInfo.TrackingUrl = CreateUrl(templateLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                }

                #endregion

                // The warning fires whenever no source produced a carrier name, including when the
                // shipping method row was not found.
                if (!versandInfo.Versanddienstleister.HasContent())
                {
                    Log.Warning($"Couldnt map logistiker for versandart {versandArt} ({VersandArt}) - please rename versandart with logistikername");
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the carrier search; fields set before it stay in the returned
                // info.
                Log.Warning(ex);
            }

            return versandInfo;
        }

        /// <summary>Creates an URL.</summary>
        /// <param name="url">The URL.</param>
        /// <param name="identcode">The identcode.</param>
        /// <param name="plz">The plz.</param>
        /// <param name="erstellt">The erstellt.</param>
        /// <returns>The created URL.</returns>
        private static string CreateUrl(string url, string identcode, string plz, DateTime? erstellt)
        {
            try
            {
                // With no template, the result is an empty URL.
                if (!url.HasContent())
                {
                    return string.Empty;
                }

                if (!identcode.HasContent())
                {
                    // Without a code the template comes back unchanged, placeholders included.
                    // Rows read by GetNonTrackingIdBestellVersandInfos have empty codes and take
                    // this path.
                    return url;
                }

                // replace invalid characters at first
                identcode = identcode.Replace(" ", "%20");
                // Together with the space replacement above, four reserved characters are
                // percent-encoded, so "AB 1&2" becomes "AB%201%262". Other characters, '%'
                // included, are left as they are.
                identcode = identcode.Replace("&", "%26");
                identcode = identcode.Replace("=", "%3D");
                identcode = identcode.Replace("?", "%3F");

                // replace placeholders
                url = url.Replace("#IdentCode#", identcode);
                // A null postal code empties the placeholder instead of failing.
                url = url.Replace("#PLZ#", plz ?? string.Empty);
                // Without a creation date, the #Tag#, #Monat# and #Jahr# placeholders stay in the
                // URL. With a date they get the two-digit day, the two-digit month and the
                // four-digit year.
                if (erstellt.HasValue)
                {
                    url = url.Replace("#Tag#", $"{erstellt.Value:dd}");
                    url = url.Replace("#Monat#", $"{erstellt:MM}");
                    url = url.Replace("#Jahr#", $"{erstellt:yyyy}");
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (NullReferenceException)
            {
            }

            // After a caught exception, the URL is returned with the replacements made up to that
            // point.
            return url;
        }
    }
}
