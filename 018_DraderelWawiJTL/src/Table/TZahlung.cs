using System;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The zahlung table object.</summary>
    public sealed class TZahlung : WawiTable
    {
        /// <summary>Initializes a new instance of the <see cref="TZahlung"/> class.</summary>
        public TZahlung()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tZahlung";

        /// <summary>Gets or sets the name.</summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }

        /// <summary>Gets or sets the datum.</summary>
        public DateTime? Datum
        {
            get => (DateTime?)this[(int)Columns.Datum];
            set => this[(int)Columns.Datum] = value;
        }

        /// <summary>Gets or sets the betrag.</summary>
        public decimal Betrag
        {
            get => GetDecimal((int)Columns.Betrag);
            set => this[(int)Columns.Betrag] = value;
        }

        /// <summary>Gets or sets the bestellung.</summary>
        public int Bestellung
        {
            get => GetInt32((int)Columns.Bestellung);
            set => this[(int)Columns.Bestellung] = value;
        }

        /// <summary>Gets or sets the benutzer.</summary>
        public int Benutzer
        {
            get => GetInt32((int)Columns.Benutzer);
            set => this[(int)Columns.Benutzer] = value;
        }

        /// <summary>Gets or sets the anzahlung.</summary>
        public byte Anzahlung
        {
            // This flag is read as a byte; 0 and 1 are the usual values, but the code does not
            // enforce that range.
            get => GetByte((int)Columns.Anzahlung);
            set => this[(int)Columns.Anzahlung] = value;
        }

        /// <summary>Gets or sets the hinweis.</summary>
        public string Hinweis
        {
            get => (string)this[(int)Columns.Hinweis];
            set => this[(int)Columns.Hinweis] = value;
        }

        /// <summary>Gets or sets the zahlungsart.</summary>
        public int Zahlungsart
        {
            get => GetInt32((int)Columns.Zahlungsart);
            set => this[(int)Columns.Zahlungsart] = value;
        }

        /// <summary>Gets or sets the kein export.</summary>
        public byte KeinExport
        {
            get => GetByte((int)Columns.KeinExport);
            set => this[(int)Columns.KeinExport] = value;
        }

        /// <summary>Gets or sets the sk r manuell.</summary>
        public string SKRManuell
        {
            get => (string)this[(int)Columns.SKRManuell];
            set => this[(int)Columns.SKRManuell] = value;
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            RegisterColumn((int)Columns.ID, "kZahlung"); // PK
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Datum, "dDatum");
            // The amount is kept as a decimal with no currency column here, so its meaning depends
            // on the linked order.
            RegisterColumn((int)Columns.Betrag, "fBetrag");
            // References the order that this payment belongs to, by its wawi id.
            RegisterColumn((int)Columns.Bestellung, "kBestellung");
            RegisterColumn((int)Columns.Benutzer, "kBenutzer");
            RegisterColumn((int)Columns.Anzahlung, "nAnzahlung");
            RegisterColumn((int)Columns.Hinweis, "cHinweis");
            RegisterColumn((int)Columns.Zahlungsart, "kZahlungsart");
            RegisterColumn((int)Columns.KeinExport, "nKeinExport");
            RegisterColumn((int)Columns.SKRManuell, "cSKRManuell");
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The id.</summary>
            ID,

            /// <summary>The name.</summary>
            Name,

            /// <summary>The datum.</summary>
            Datum,

            /// <summary>The betrag.</summary>
            Betrag,

            /// <summary>The bestellung.</summary>
            Bestellung,

            /// <summary>The benutzer.</summary>
            Benutzer,

            /// <summary>The anzahlung.</summary>
            Anzahlung,

            /// <summary>The hinweis.</summary>
            Hinweis,

            /// <summary>The zahlungsart.</summary>
            Zahlungsart,

            /// <summary>The kein export.</summary>
            KeinExport,

            /// <summary>The sk r manuell.</summary>
            SKRManuell
        }
    }
}
