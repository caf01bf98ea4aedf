using Draderel.Common.Database;
using Draderel.Common.Interface;
using System;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tLieferschein
    /// </summary>
    public sealed class TLieferschein : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TLieferschein() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tLieferschein";
        /// <summary>
        /// Gibt die ID der Bestellung zurück
        /// </summary>
        public int Bestellung
        {
            // Read as a 32-bit reference, while the record's own ID (Id) is handled by the base
            // class.
            get => GetInt32((int)Columns.Bestellung);
            set => this[(int)Columns.Bestellung] = value;
        }
        /// <summary>
        /// Gibt die ID des Benutzers zurück
        /// </summary>
        public int Benutzer
        {
            get => GetInt32((int)Columns.Benutzer);
            set => this[(int)Columns.Benutzer] = value;
        }
        /// <summary>
        /// Gibt die VorgangsNr des Lieferscheines zurück
        /// </summary>
        public string LieferscheinNr
        {
            get => (string)this[(int)Columns.LieferscheinNr];
            set => this[(int)Columns.LieferscheinNr] = value;
        }
        /// <summary>
        /// Gibt einen Hinweis auf dem Lieferschein zurück
        /// </summary>
        public string Hinweis
        {
            get => (string)this[(int)Columns.Hinweis];
            set => this[(int)Columns.Hinweis] = value;
        }
        /// <summary>
        /// Gibt das Versanddatum per Mail zurück
        /// </summary>
        public DateTime? MailVersand
        {
            get => (DateTime?)this[(int)Columns.MailVersand];
            set => this[(int)Columns.MailVersand] = value;
        }
        /// <summary>
        /// Gibt das Erstelldatum des Lieferscheines zurück
        /// </summary>
        public DateTime? Erstellt
        {
            get => (DateTime?)this[(int)Columns.Erstellt];
            set => this[(int)Columns.Erstellt] = value;
        }
        /// <summary>
        /// Gibt das Druckdatum des Lieferscheines zurück
        /// </summary>
        public DateTime? Gedruckt
        {
            get => (DateTime?)this[(int)Columns.Gedruckt];
            set => this[(int)Columns.Gedruckt] = value;
        }
        /// <summary>
        /// Gibt ob es sich um einen Fulfillment-Lieferschein handelt zurück
        /// </summary>
        public bool Fulfillment
        {
            // Reads the integer column nFulfillment as a bool. The setter stores the bool value as
            // given.
            get => DecodeIntBool((int)Columns.Fulfillment);
            set => this[(int)Columns.Fulfillment] = value;
        }
        /// <summary>
        /// Gibt die ID der Lieferantenbestellung zurück
        /// </summary>
        public int LieferantenBestellung
        {
            get => GetInt32((int)Columns.LieferantenBestellung);
            set => this[(int)Columns.LieferantenBestellung] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kLieferschein");
            RegisterColumn((int)Columns.Bestellung, "kBestellung");
            RegisterColumn((int)Columns.Benutzer, "kBenutzer");
            RegisterColumn((int)Columns.LieferscheinNr, "cLieferscheinNr");
            RegisterColumn((int)Columns.Hinweis, "cHinweis");
            RegisterColumn((int)Columns.MailVersand, "dMailVersand");
            RegisterColumn((int)Columns.Erstellt, "dErstellt");
            RegisterColumn((int)Columns.Gedruckt, "dGedruckt");
            RegisterColumn((int)Columns.Fulfillment, "nFulfillment");
            RegisterColumn((int)Columns.LieferantenBestellung, "kLieferantenBestellung");
        }

        /// <summary>
        /// Liefert die Tabelle als LieferscheinVersandInfo.
        /// </summary>
        /// <returns>LieferscheinVersandInfo.</returns>
        public LieferscheinVersandInfo ToLieferscheinVersandInfo()
        {
            // Copies the delivery note's ID and its note, date, flag and number fields. The order
            // and user references are not carried over.
            LieferscheinVersandInfo lvi = new LieferscheinVersandInfo();
            lvi.WawiId = Id;
            // WawiId is this row's own Id, so the ID refers to this tLieferschein
            // row.
            lvi.Hinweis = Hinweis;
            lvi.MailVersand = MailVersand;
            lvi.Erstellt = Erstellt;
            lvi.Gedruckt = Gedruckt;
            lvi.IstFulfillment = Fulfillment;
            lvi.LieferantenBestellung = LieferantenBestellung;
            lvi.LieferscheinNr = LieferscheinNr;
            return lvi;
        }

        /// <summary>
        /// Columns from TLieferschein
        /// </summary>
        public enum Columns : int
        {
            ID,
            Bestellung,
            Benutzer,
            LieferscheinNr,
            Hinweis,
            MailVersand,
            Erstellt,
            Gedruckt,
            Fulfillment,
            LieferantenBestellung,
            KLieferschein = ID
        }
    }
}
