/*
 * Maps rows of the tWarenLager table onto typed properties and turns them into WarenLager objects.
 * Properties read and write the row at the index of their Columns member: strings through the base
 * indexer, numbers through the GetInt32 and GetByte helpers. RegisterColumns pairs each index with
 * a column name. Convert copies only the id, the name and the country into a new WarenLager.
 * GetWarenLagerByLand loads every row through the Table.TWarenLager type, converts each one and
 * groups the results in a dictionary keyed by Land. It logs and skips rows that fail instead of
 * aborting.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Warenlager
    /// </summary>
    public sealed class TWarenLager : WawiTable, ITransformable<WarenLager>
    {
        /// <summary>
        /// Declaration order gives the indices, from ID at 0 through Jfwid at 47. The same members
        /// index both the properties and RegisterColumns, so the two stay in step as long as each
        /// member is registered below.
        /// </summary>
        public enum Columns : int
        {
            ID,
            Name,
            Kuerzel,
            LagerTyp,
            Beschreibung,
            Strasse,
            PLZ,
            Ort,
            Land,
            AnsprechpartnerAnrede,
            AnsprechpartnerVorname,
            AnsprechpartnerName,
            AnsprechpartnerTel,
            AnsprechpartnerFax,
            AnsprechpartnerEMail,
            AnsprechpartnerAbteilung,
            Bundesland,
            Firma,
            User,
            Fulfillment,
            LagerplatzVerwaltung,
            AuslieferungsPrio,
            PackStationAktiv,
            Dimension1Name,
            Dimension1Trennzeichen,
            Dimension1Laenge,
            Dimension1Typ,
            Dimension2Name,
            Dimension2Trennzeichen,
            Dimension2Laenge,
            Dimension2Typ,
            Dimension3Name,
            Dimension3Trennzeichen,
            Dimension3Laenge,
            Dimension3Typ,
            Dimension4Name,
            Dimension4Trennzeichen,
            Dimension4Laenge,
            Dimension4Typ,
            Dimension5Name,
            Dimension5Trennzeichen,
            Dimension5Laenge,
            Dimension5Typ,
            EmpfaengerFirma,
            QuellLager,
            ZielLager,
            Aktiv,
            Jfwid,
        }

        /// <summary>
        /// Warenlager
        /// </summary>
        public TWarenLager() : base(typeof(Columns))
        {
        }

        /// <summary>
        /// No property wraps the ID column, so code in this class reaches the key through the
        /// inherited Id, as Convert does.
        /// </summary>
        public override string TableName
        {
            get { return "tWarenLager"; }
        }

        /// <summary>
        /// Name through Bundesland are strings read with a direct cast, so a null stored value
        /// reads as null rather than throwing.
        /// </summary>
        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string Kuerzel
        {
            get { return (string) this[(int) Columns.Kuerzel]; }
            set { this[(int) Columns.Kuerzel] = value; }
        }

        public string LagerTyp
        {
            get { return (string) this[(int) Columns.LagerTyp]; }
            set { this[(int) Columns.LagerTyp] = value; }
        }

        public string Beschreibung
        {
            get { return (string) this[(int) Columns.Beschreibung]; }
            set { this[(int) Columns.Beschreibung] = value; }
        }

        /// <summary>
        /// Strasse, PLZ, Ort, Land and Bundesland hold the address as plain strings. Land is the
        /// only one Convert passes on, after GetLand turns it into a Land value.
        /// </summary>
        public string Strasse
        {
            get { return (string) this[(int) Columns.Strasse]; }
            set { this[(int) Columns.Strasse] = value; }
        }

        public string PLZ
        {
            get { return (string) this[(int) Columns.PLZ]; }
            set { this[(int) Columns.PLZ] = value; }
        }

        public string Ort
        {
            get { return (string) this[(int) Columns.Ort]; }
            set { this[(int) Columns.Ort] = value; }
        }

        public string Land
        {
            get { return (string) this[(int) Columns.Land]; }
            set { this[(int) Columns.Land] = value; }
        }

        /// <summary>
        /// The six Ansprechpartner properties carry the contact person's details as strings. None
        /// of them is used by Convert or GetWarenLagerByLand.
        /// </summary>
        public string AnsprechpartnerAnrede
        {
            get { return (string) this[(int) Columns.AnsprechpartnerAnrede]; }
            set { this[(int) Columns.AnsprechpartnerAnrede] = value; }
        }

        public string AnsprechpartnerVorname
        {
            get { return (string) this[(int) Columns.AnsprechpartnerVorname]; }
            set { this[(int) Columns.AnsprechpartnerVorname] = value; }
        }

        public string AnsprechpartnerName
        {
            get { return (string) this[(int) Columns.AnsprechpartnerName]; }
            set { this[(int) Columns.AnsprechpartnerName] = value; }
        }

        public string AnsprechpartnerTel
        {
            get { return (string) this[(int) Columns.AnsprechpartnerTel]; }
            set { this[(int) Columns.AnsprechpartnerTel] = value; }
        }

        public string AnsprechpartnerFax
        {
            get { return (string) this[(int) Columns.AnsprechpartnerFax]; }
            set { this[(int) Columns.AnsprechpartnerFax] = value; }
        }

        public string AnsprechpartnerEMail
        {
            get { return (string) this[(int) Columns.AnsprechpartnerEMail]; }
            set { this[(int) Columns.AnsprechpartnerEMail] = value; }
        }

        public string AnsprechpartnerAbteilung
        {
            get { return (string) this[(int) Columns.AnsprechpartnerAbteilung]; }
            set { this[(int) Columns.AnsprechpartnerAbteilung] = value; }
        }

        public string Bundesland
        {
            get { return (string) this[(int) Columns.Bundesland]; }
            set { this[(int) Columns.Bundesland] = value; }
        }

        /// <summary>
        /// Firma and User are ints in k-prefixed columns, read through GetInt32 rather than a
        /// direct cast.
        /// </summary>
        public int Firma
        {
            get { return this.GetInt32((int) Columns.Firma); }
            set { this[(int) Columns.Firma] = value; }
        }

        public int User
        {
            get { return this.GetInt32((int) Columns.User); }
            set { this[(int) Columns.User] = value; }
        }

        /// <summary>
        /// Fulfillment, LagerplatzVerwaltung and PackStationAktiv are bytes from n-prefixed
        /// columns. AuslieferungsPrio sits between them as an int from an n-prefixed column too.
        /// </summary>
        public byte Fulfillment
        {
            get { return this.GetByte((int) Columns.Fulfillment); }
            set { this[(int) Columns.Fulfillment] = value; }
        }

        public byte LagerplatzVerwaltung
        {
            get { return this.GetByte((int) Columns.LagerplatzVerwaltung); }
            set { this[(int) Columns.LagerplatzVerwaltung] = value; }
        }

        public int AuslieferungsPrio
        {
            get { return this.GetInt32((int) Columns.AuslieferungsPrio); }
            set { this[(int) Columns.AuslieferungsPrio] = value; }
        }

        public byte PackStationAktiv
        {
            get { return this.GetByte((int) Columns.PackStationAktiv); }
            set { this[(int) Columns.PackStationAktiv] = value; }
        }

        /// <summary>
        /// Five blocks follow, Dimension1 to Dimension5, each with the same four members: a string
        /// name, a string separator, a byte length and a byte type. Each maps to columns numbered
        /// the same way.
        /// </summary>
        public string Dimension1Name
        {
            get { return (string) this[(int) Columns.Dimension1Name]; }
            set { this[(int) Columns.Dimension1Name] = value; }
        }

        public string Dimension1Trennzeichen
        {
            get { return (string) this[(int) Columns.Dimension1Trennzeichen]; }
            set { this[(int) Columns.Dimension1Trennzeichen] = value; }
        }

        /// <summary>
        /// Because this is a byte, the length is limited to 0 to 255 in every dimension block.
        /// </summary>
        public byte Dimension1Laenge
        {
            get { return this.GetByte((int) Columns.Dimension1Laenge); }
            set { this[(int) Columns.Dimension1Laenge] = value; }
        }

        public byte Dimension1Typ
        {
            get { return this.GetByte((int) Columns.Dimension1Typ); }
            set { this[(int) Columns.Dimension1Typ] = value; }
        }

        public string Dimension2Name
        {
            get { return (string) this[(int) Columns.Dimension2Name]; }
            set { this[(int) Columns.Dimension2Name] = value; }
        }

        public string Dimension2Trennzeichen
        {
            get { return (string) this[(int) Columns.Dimension2Trennzeichen]; }
            set { this[(int) Columns.Dimension2Trennzeichen] = value; }
        }

        public byte Dimension2Laenge
        {
            get { return this.GetByte((int) Columns.Dimension2Laenge); }
            set { this[(int) Columns.Dimension2Laenge] = value; }
        }

        public byte Dimension2Typ
        {
            get { return this.GetByte((int) Columns.Dimension2Typ); }
            set { this[(int) Columns.Dimension2Typ] = value; }
        }

        public string Dimension3Name
        {
            get { return (string) this[(int) Columns.Dimension3Name]; }
            set { this[(int) Columns.Dimension3Name] = value; }
        }

        public string Dimension3Trennzeichen
        {
            get { return (string) this[(int) Columns.Dimension3Trennzeichen]; }
            set { this[(int) Columns.Dimension3Trennzeichen] = value; }
        }

        public byte Dimension3Laenge
        {
            get { return this.GetByte((int) Columns.Dimension3Laenge); }
            set { this[(int) Columns.Dimension3Laenge] = value; }
        }

        public byte Dimension3Typ
        {
            get { return this.GetByte((int) Columns.Dimension3Typ); }
            set { this[(int) Columns.Dimension3Typ] = value; }
        }

        public string Dimension4Name
        {
            get { return (string) this[(int) Columns.Dimension4Name]; }
            set { this[(int) Columns.Dimension4Name] = value; }
        }

        public string Dimension4Trennzeichen
        {
            get { return (string) this[(int) Columns.Dimension4Trennzeichen]; }
            set { this[(int) Columns.Dimension4Trennzeichen] = value; }
        }

        public byte Dimension4Laenge
        {
            get { return this.GetByte((int) Columns.Dimension4Laenge); }
            set { this[(int) Columns.Dimension4Laenge] = value; }
        }

        public byte Dimension4Typ
        {
            get { return this.GetByte((int) Columns.Dimension4Typ); }
            set { this[(int) Columns.Dimension4Typ] = value; }
        }

        public string Dimension5Name
        {
            get { return (string) this[(int) Columns.Dimension5Name]; }
            set { this[(int) Columns.Dimension5Name] = value; }
        }

        public string Dimension5Trennzeichen
        {
            get { return (string) this[(int) Columns.Dimension5Trennzeichen]; }
            set { this[(int) Columns.Dimension5Trennzeichen] = value; }
        }

        public byte Dimension5Laenge
        {
            get { return this.GetByte((int) Columns.Dimension5Laenge); }
            set { this[(int) Columns.Dimension5Laenge] = value; }
        }

        public byte Dimension5Typ
        {
            get { return this.GetByte((int) Columns.Dimension5Typ); }
            set { this[(int) Columns.Dimension5Typ] = value; }
        }

        /// <summary>
        /// EmpfaengerFirma is a plain string from cEmpfaengerFirma, separate from the int Firma
        /// above.
        /// </summary>
        public string EmpfaengerFirma
        {
            get { return (string) this[(int) Columns.EmpfaengerFirma]; }
            set { this[(int) Columns.EmpfaengerFirma] = value; }
        }

        /// <summary>
        /// QuellLager and ZielLager are ints in kQuellLager and kZielLager. They use the same k
        /// prefix this table uses for its own key kWarenLager.
        /// </summary>
        public int QuellLager
        {
            get { return this.GetInt32((int) Columns.QuellLager); }
            set { this[(int) Columns.QuellLager] = value; }
        }

        public int ZielLager
        {
            get { return this.GetInt32((int) Columns.ZielLager); }
            set { this[(int) Columns.ZielLager] = value; }
        }

        /// <summary>
        /// Aktiv is a byte. Nothing in this class filters on it, so GetWarenLagerByLand returns
        /// rows whatever its value.
        /// </summary>
        public byte Aktiv
        {
            get { return this.GetByte((int) Columns.Aktiv); }
            set { this[(int) Columns.Aktiv] = value; }
        }

        public string Jfwid
        {
            get { return (string) this[(int) Columns.Jfwid]; }
            set { this[(int) Columns.Jfwid] = value; }
        }

        /// <summary>
        /// Pairs all 48 indices with column names in enum order. Because properties only know the
        /// index, a wrong name here makes a property read another column's value.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kWarenLager");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Kuerzel, "cKuerzel");
            RegisterColumn((int) Columns.LagerTyp, "cLagerTyp");
            RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int) Columns.Strasse, "cStrasse");
            RegisterColumn((int) Columns.PLZ, "cPLZ");
            RegisterColumn((int) Columns.Ort, "cOrt");
            RegisterColumn((int) Columns.Land, "cLand");
            RegisterColumn((int) Columns.AnsprechpartnerAnrede, "cAnsprechpartnerAnrede");
            RegisterColumn((int) Columns.AnsprechpartnerVorname, "cAnsprechpartnerVorname");
            RegisterColumn((int) Columns.AnsprechpartnerName, "cAnsprechpartnerName");
            RegisterColumn((int) Columns.AnsprechpartnerTel, "cAnsprechpartnerTel");
            RegisterColumn((int) Columns.AnsprechpartnerFax, "cAnsprechpartnerFax");
            RegisterColumn((int) Columns.AnsprechpartnerEMail, "cAnsprechpartnerEMail");
            RegisterColumn((int) Columns.AnsprechpartnerAbteilung, "cAnsprechpartnerAbteilung");
            RegisterColumn((int) Columns.Bundesland, "cBundesland");
            RegisterColumn((int) Columns.Firma, "kFirma");
            RegisterColumn((int) Columns.User, "kUser");
            RegisterColumn((int) Columns.Fulfillment, "nFulfillment");
            RegisterColumn((int) Columns.LagerplatzVerwaltung, "nLagerplatzVerwaltung");
            RegisterColumn((int) Columns.AuslieferungsPrio, "nAuslieferungsPrio");
            RegisterColumn((int) Columns.PackStationAktiv, "nPackStationAktiv");
            RegisterColumn((int) Columns.Dimension1Name, "cDimension1Name");
            RegisterColumn((int) Columns.Dimension1Trennzeichen, "cDimension1Trennzeichen");
            RegisterColumn((int) Columns.Dimension1Laenge, "nDimension1Laenge");
            RegisterColumn((int) Columns.Dimension1Typ, "nDimension1Typ");
            RegisterColumn((int) Columns.Dimension2Name, "cDimension2Name");
            RegisterColumn((int) Columns.Dimension2Trennzeichen, "cDimension2Trennzeichen");
            RegisterColumn((int) Columns.Dimension2Laenge, "nDimension2Laenge");
            RegisterColumn((int) Columns.Dimension2Typ, "nDimension2Typ");
            RegisterColumn((int) Columns.Dimension3Name, "cDimension3Name");
            RegisterColumn((int) Columns.Dimension3Trennzeichen, "cDimension3Trennzeichen");
            RegisterColumn((int) Columns.Dimension3Laenge, "nDimension3Laenge");
            RegisterColumn((int) Columns.Dimension3Typ, "nDimension3Typ");
            RegisterColumn((int) Columns.Dimension4Name, "cDimension4Name");
            RegisterColumn((int) Columns.Dimension4Trennzeichen, "cDimension4Trennzeichen");
            RegisterColumn((int) Columns.Dimension4Laenge, "nDimension4Laenge");
            RegisterColumn((int) Columns.Dimension4Typ, "nDimension4Typ");
            RegisterColumn((int) Columns.Dimension5Name, "cDimension5Name");
            RegisterColumn((int) Columns.Dimension5Trennzeichen, "cDimension5Trennzeichen");
            RegisterColumn((int) Columns.Dimension5Laenge, "nDimension5Laenge");
            RegisterColumn((int) Columns.Dimension5Typ, "nDimension5Typ");
            RegisterColumn((int) Columns.EmpfaengerFirma, "cEmpfaengerFirma");
            RegisterColumn((int) Columns.QuellLager, "kQuellLager");
            RegisterColumn((int) Columns.ZielLager, "kZielLager");
            RegisterColumn((int) Columns.Aktiv, "nAktiv");
            RegisterColumn((int) Columns.Jfwid, "cJfwid");
        }

        /// <summary>
        /// Builds a WarenLager from three fields only: Id becomes WawiId, Name is copied, and Land
        /// is passed to GetLand as stored. Unlike the grouping in GetWarenLagerByLand, it applies
        /// no default for a null Land.
        /// </summary>
        public WarenLager Convert()
        {
            return new WarenLager()
            {
                WawiId = this.Id,
                Name = this.Name,
                Land = Draderel.Common.Interface.Land.GetLand(this.Land),
            };
        }

        /// <summary>
        /// Gibt Warenlager zurück
        /// </summary>
        /// <param name="wawi">Datenbankschnittstelle</param>
        /// <returns>Liste von Warenlagern</returns>
        public static Dictionary<Land, List<WarenLager>> GetWarenLagerByLand(DatabaseConnector wawi)
        {
            // The result starts empty and is returned as it stands even if the query fails.
            // Callers get an empty or partly filled dictionary rather than an exception.
            Dictionary<Land, List<WarenLager>> list = new Dictionary<Land, List<WarenLager>>();
            // This outer try covers the query and its enumeration; a failure there is logged below
            // and ends the loop.
            try
            {   
                // The rows are read through the TWarenLager type in the Draderel.Wawi.JTL.Table
                // namespace, and its own Convert builds the entries.
                var warenlager = wawi.Select<Draderel.Wawi.JTL.Table.TWarenLager>().Execute();
                // Rows are visited in the order Execute yields them, which is also the order of
                // the entries within each country's list.
                foreach (Draderel.Wawi.JTL.Table.TWarenLager warenlagerTable in warenlager)
                {
                    // The inner try keeps one bad row from stopping the rest: if GetLand or
                    // Convert throws, that row is logged and left out.
                    try {
                        // A null Land is looked up as "Deutschland", so such rows join the group
                        // of rows stored under that name when GetLand returns equal keys for equal
                        // names. For example, rows with Land null, "Deutschland" and "Österreich"
                        // give two keys, the first holding two warehouses.
                        Land land = Draderel.Common.Interface.Land.GetLand(warenlagerTable.Land ?? "Deutschland");
                        // A list is created the first time a country appears. This happens before
                        // Convert runs, so a row whose Convert throws can leave an empty list
                        // behind under its key.
                        if (!list.ContainsKey(land))
                        {
                            list[land] = new List<WarenLager>();
                        }
                        list[land].Add(warenlagerTable.Convert());
                    }
                    catch (Exception ex) {
                        // The exception is logged as a warning only, and the loop continues with
                        // the next row.
                        Log.Warning(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows grouped before the failure stay in the returned dictionary.
                Log.Warning(ex);
            }
            return list;
        }
	}
}
