/*
 * Maps rows of the teinstellungen table onto typed properties. The constructor hands the Columns
 * enum to WawiTable, RegisterColumns ties each enum slot to a database column name, and each
 * property reads or writes its slot through the indexer cast to int. Text columns are cast
 * straight to string, numbers go through GetInt32 or GetDecimal, and the flags are turned into
 * bool by DecodeStringBool or DecodeIntBool and written back with EncodeIntBool. The enum, the
 * RegisterColumn calls and the properties must agree on every index for a value to land in the
 * right column.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TEinstellungen : WawiTable
    {
        /// <summary>
        /// Passes the Columns enum type to WawiTable. Every property below indexes this row by
        /// casting a Columns member to int, so enum members and RegisterColumns calls must stay in
        /// step.
        /// </summary>
        public TEinstellungen() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "teinstellungen"; }
        }

        public string KopfPic
        {
            get { return (string)this[(int)Columns.KopfPic]; }
            set { this[(int)Columns.KopfPic] = value; }
        }

        public string Drucker
        {
            get { return (string)this[(int)Columns.Drucker]; }
            set { this[(int)Columns.Drucker] = value; }
        }

        /// <summary>
        /// Read through GetDecimal and stored in column fMwSt.
        /// </summary>
        public decimal MwSt
        {
            get { return GetDecimal((int)Columns.MwSt); }
            set { this[(int)Columns.MwSt] = value; }
        }

        public int Zahlungsziel
        {
            get { return GetInt32((int)Columns.Zahlungsziel); }
            set { this[(int)Columns.Zahlungsziel] = value; }
        }

        public string Fax
        {
            get { return (string)this[(int)Columns.Fax]; }
            set { this[(int)Columns.Fax] = value; }
        }

        /// <summary>
        /// Reads via DecodeStringBool and writes via EncodeIntBool. LootSize, LagerKleinerNull,
        /// Rechnung2x, Lieferschein2x and Beschreibung use the same pair over their c-prefixed
        /// columns.
        /// </summary>
        public bool Lagerbestand
        {
            get { return DecodeStringBool((int)Columns.Lagerbestand); }
            set { EncodeIntBool((int)Columns.Lagerbestand, value); }
        }

        public bool LootSize
        {
            get { return DecodeStringBool((int)Columns.LootSize); }
            set { EncodeIntBool((int)Columns.LootSize, value); }
        }

        public bool LagerKleinerNull
        {
            get { return DecodeStringBool((int)Columns.LagerKleinerNull); }
            set { EncodeIntBool((int)Columns.LagerKleinerNull, value); }
        }

        public string FaxParam
        {
            get { return (string)this[(int)Columns.FaxParam]; }
            set { this[(int)Columns.FaxParam] = value; }
        }

        public bool Rechnung2x
        {
            get { return DecodeStringBool((int)Columns.Rechnung2x); }
            set { EncodeIntBool((int)Columns.Rechnung2x, value); }
        }

        public string RechnungsDrucker
        {
            get { return (string)this[(int)Columns.RechnungsDrucker]; }
            set { this[(int)Columns.RechnungsDrucker] = value; }
        }

        public string USt
        {
            get { return (string)this[(int)Columns.USt]; }
            set { this[(int)Columns.USt] = value; }
        }

        public string EtikettDrucker
        {
            get { return (string)this[(int)Columns.EtikettDrucker]; }
            set { this[(int)Columns.EtikettDrucker] = value; }
        }

        /// <summary>
        /// Unlike the flags above, Runden sits on an n-prefixed column and is read with
        /// DecodeIntBool, the counterpart of its EncodeIntBool setter.
        /// </summary>
        public bool Runden
        {
            get { return DecodeIntBool((int)Columns.Runden); }
            set { EncodeIntBool((int)Columns.Runden, value); }
        }

        public int Log
        {
            get { return GetInt32((int)Columns.Log); }
            set { this[(int)Columns.Log] = value; }
        }

        public string LogPfad
        {
            get { return (string)this[(int)Columns.LogPfad]; }
            set { this[(int)Columns.LogPfad] = value; }
        }

        public bool Lieferschein2x
        {
            get { return DecodeStringBool((int)Columns.Lieferschein2x); }
            set { EncodeIntBool((int)Columns.Lieferschein2x, value); }
        }

        /// <summary>
        /// The property name differs from its slot: it reads and writes Columns.LagerAnzahl, which
        /// RegisterColumns binds to nLagerAnzahl.
        /// </summary>
        public int ZahlLagerAnzahlungsziel
        {
            get { return GetInt32((int)Columns.LagerAnzahl); }
            set { this[(int)Columns.LagerAnzahl] = value; }
        }

        public bool Beschreibung
        {
            get { return DecodeStringBool((int)Columns.Beschreibung); }
            set { EncodeIntBool((int)Columns.Beschreibung, value); }
        }

        /// <summary>
        /// Bound to column nAuftragAendern. The enum member keeps the umlaut, while the database
        /// name spells it out as ae.
        /// </summary>
        public int AuftragÄndern
        {
            get { return GetInt32((int)Columns.AuftragÄndern); }
            set { this[(int)Columns.AuftragÄndern] = value; }
        }

        public int SNAbfragen
        {
            get { return GetInt32((int)Columns.SNAbfragen); }
            set { this[(int)Columns.SNAbfragen] = value; }
        }

        /// <summary>
        /// Binds each enum slot to its column name, with the ID slot 0 on the key column
        /// kEinstellungen. A new column needs an enum member, a RegisterColumn call and a property
        /// that use the same index.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kEinstellungen");
            RegisterColumn((int)Columns.KopfPic, "cKopfPic");
            RegisterColumn((int)Columns.Drucker, "cDrucker");
            RegisterColumn((int)Columns.MwSt, "fMwSt");
            RegisterColumn((int)Columns.Zahlungsziel, "nZahlungsziel");
            RegisterColumn((int)Columns.Fax, "cFax");
            RegisterColumn((int)Columns.Lagerbestand, "cLagerbestand");
            RegisterColumn((int)Columns.LootSize, "cLootSize");
            RegisterColumn((int)Columns.LagerKleinerNull, "cLagerKleinerNull");
            RegisterColumn((int)Columns.FaxParam, "cFaxParam");
            RegisterColumn((int)Columns.Rechnung2x, "cRechnung2x");
            RegisterColumn((int)Columns.RechnungsDrucker, "cRechnungsDrucker");
            RegisterColumn((int)Columns.USt, "cUSt");
            RegisterColumn((int)Columns.EtikettDrucker, "cEtikettDrucker");
            RegisterColumn((int)Columns.Runden, "nRunden");
            RegisterColumn((int)Columns.Log, "nLog");
            RegisterColumn((int)Columns.LogPfad, "cLogPfad");
            RegisterColumn((int)Columns.Lieferschein2x, "cLieferschein2x");
            RegisterColumn((int)Columns.LagerAnzahl, "nLagerAnzahl");
            RegisterColumn((int)Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int)Columns.AuftragÄndern, "nAuftragAendern");
            RegisterColumn((int)Columns.SNAbfragen, "nSNAbfragen");
        }

        /// <summary>
        /// 22 members from ID = 0 to SNAbfragen = 21, each with exactly one RegisterColumn call
        /// above.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            KopfPic,
            Drucker,
            MwSt,
            Zahlungsziel,
            Fax,
            Lagerbestand,
            LootSize,
            LagerKleinerNull,
            FaxParam,
            Rechnung2x,
            RechnungsDrucker,
            USt,
            EtikettDrucker,
            Runden,
            Log,
            LogPfad,
            Lieferschein2x,
            LagerAnzahl,
            Beschreibung,
            AuftragÄndern,
            SNAbfragen
        }
    }
}
