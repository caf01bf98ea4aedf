using System;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tWaehrung
    /// </summary>
    public sealed class TWaehrung : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TWaehrung() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tWaehrung";
        /// <summary>
        /// Gibt den Währungscode der Währung zurück (ISO 4217).
        /// </summary>
        public string Name
        {
            // The getter casts the stored value straight to string. A null value stays null, and a
            // value of another type throws.
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }
        /// <summary>
        /// Gibt den HTML Code des Währungssymboles zurück.
        /// </summary>
        public string NameHTML
        {
            get => (string)this[(int)Columns.NameHTML];
            set => this[(int)Columns.NameHTML] = value;
        }
        /// <summary>
        /// Gibt den Umrechnungsfaktor in Hausswährung zurück.
        /// </summary>
        public double Faktor
        {
            get => GetDouble((int)Columns.Faktor);
            set => this[(int)Columns.Faktor] = value;
        }
        /// <summary>
        /// Gibt den Währungscode zurück, welcher im Einkaufs-/Verkaufsonline-Shop-System verwendet wird (ISO 4217).
        /// </summary>
        public string EAMapping
        {
            get => (string)this[(int)Columns.EAMapping];
            set => this[(int)Columns.EAMapping] = value;
        }
        /// <summary>
        /// Zeigt an, ob die Währung Standardwährung ist.
        /// </summary>
        public byte Standard
        {
            get => GetByte((int)Columns.Standard);
            set => this[(int)Columns.Standard] = value;
        }
        /// <summary>
        /// Zeigt an, ob die Währung beim Export vor den Betrag gestellt wird.
        /// </summary>
        public byte VorBetrag
        {
            get => GetByte((int)Columns.VorBetrag);
            set => this[(int)Columns.VorBetrag] = value;
        }
        /// <summary>
        /// Im Shopsystem wird das für den Währungsexport verwendet.
        /// </summary>
        public string TrennzeichenCent
        {
            get => (string)this[(int)Columns.TrennzeichenCent];
            set => this[(int)Columns.TrennzeichenCent] = value;
        }
        /// <summary>
        /// Im Shopsystem wird das für den Währungsexport verwendet.
        /// </summary>
        public string TrennzeichenTausend
        {
            get => (string)this[(int)Columns.TrennzeichenTausend];
            set => this[(int)Columns.TrennzeichenTausend] = value;
        }
        /// <summary>
        /// Gibt das Datum des letzes Kurs-Updates an.
        /// </summary>
        public DateTime? Aktualisiert
        {
            get => (DateTime?)this[(int)Columns.Aktualisiert];
            set => this[(int)Columns.Aktualisiert] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // Each enum value is used as the column index. Every member of Columns must be
            // registered here under its database column name, or its property has no mapped
            // column.
            RegisterColumn((int)Columns.ID, "kWaehrung");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.NameHTML, "cNameHTML");
            RegisterColumn((int)Columns.Faktor, "fFaktor");
            RegisterColumn((int)Columns.EAMapping, "cEAMapping");
            RegisterColumn((int)Columns.Standard, "nStandard");
            RegisterColumn((int)Columns.VorBetrag, "nVorBetrag");
            RegisterColumn((int)Columns.TrennzeichenCent, "cTrennzeichenCent");
            RegisterColumn((int)Columns.TrennzeichenTausend, "cTrennzeichenTausend");
            RegisterColumn((int)Columns.Aktualisiert, "dAktualisiert");
        }

        /// <summary>
        /// Columns from TWaehrung
        /// </summary>
        public enum Columns : int
        {
            ID,
            Name,
            NameHTML,
            Faktor,
            EAMapping,
            Standard,
            VorBetrag,
            TrennzeichenCent,
            TrennzeichenTausend,
            Aktualisiert
        }

        /// <summary>
        /// Liefert die Standardwährung von Wawi.
        /// </summary>
        /// <param name="wawi">Der Wawi Connector.</param>
        /// <returns>Wawi Währung oder null, wenn keine gefunden wurde.</returns>
        public static TWaehrung GetDefault(DatabaseConnector wawi)
        {
            // Matches on nStandard = 1. If no row has it, the result is null. If several rows have
            // it, which one comes back depends on the query order.
            return wawi.Select<TWaehrung>().Where(Columns.Standard, 1).ExecuteFirst();
        }

        /// <summary>
        /// Liefert den Umrechnungsfaktor von Hausswährung zu Fremdwährung.
        /// </summary>
        /// <param name="wawi">Der Wawi Connector.</param>
        /// <param name="waehrung">Die gewünschte Währung.</param>
        /// <returns>Kurs der Fremdwährung.</returns>
        public static double GetKurs(DatabaseConnector wawi, Waehrung waehrung)
        {
            // Currencies are matched by their shop mapping code (cEAMapping), not by cName. The
            // enum value is converted to its ISO code first.
            string name = WaehrungsUtil.ToIso(waehrung);
            TWaehrung tw = wawi.Select<TWaehrung>().Where(Columns.EAMapping, name).ExecuteFirst();
            // If no currency matches the code, the rate falls back to 1.0, so amounts stay
            // unconverted instead of failing. A matching row returns its fFaktor as stored.
            return tw?.Faktor ?? 1.0;
        }
    }
}
