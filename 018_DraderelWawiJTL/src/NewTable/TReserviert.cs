/*
 * Maps the tReserviert reservation table and keeps a running reserved quantity per article, order
 * position key and a fixed platform value. AddReserviert looks up the row for that triple. It then
 * either inserts a new row, or adds the article quantity to the existing row and writes it back
 * through an update filtered on the same triple.
 */
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TReserviert : WawiTable
    {
        /// <summary>
        /// Platform value written into kPlattform for new rows and used as a filter in both the
        /// lookup and the update, so AddReserviert only touches rows carrying this value.
        /// </summary>
        private const int DraderelPlattform = 140;

        public TReserviert() : base(typeof(Columns))
        {
        }

        public override string TableName => "tReserviert";
        /// <summary>
        /// The table has no id column, which is why an existing row is updated by filtering on its
        /// three key columns instead of by id.
        /// </summary>
        public override bool HasId => false;

        public enum Columns
        {
            Artikel,
            Anzahl,
            Key,
            Plattform,
            Bestellung,
            BestandReserviert,
            BestandReserviertEigen
        }

        public int Artikel
        {
            get => GetInt32((int)Columns.Artikel);
            set => this[(int)Columns.Artikel] = value;
        }

        public decimal Anzahl
        {
            get => GetDecimal((int)Columns.Anzahl);
            set => this[(int)Columns.Anzahl] = value;
        }

        public int Key
        {
            get => GetInt32((int)Columns.Key);
            set => this[(int)Columns.Key] = value;
        }

        public int Plattform
        {
            get => GetInt32((int)Columns.Plattform);
            set => this[(int)Columns.Plattform] = value;
        }

        public int Bestellung
        {
            get => GetInt32((int)Columns.Bestellung);
            set => this[(int)Columns.Bestellung] = value;
        }

        public decimal BestandReserviert
        {
            get => GetDecimal((int)Columns.BestandReserviert);
            set => this[(int)Columns.BestandReserviert] = value;
        }

        public decimal BestandReserviertEigen
        {
            get => GetDecimal((int)Columns.BestandReserviertEigen);
            set => this[(int)Columns.BestandReserviertEigen] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.Anzahl, "fAnzahl");
            RegisterColumn((int)Columns.Key, "kKey");
            RegisterColumn((int)Columns.Plattform, "kPlattform");
            RegisterColumn((int)Columns.Bestellung, "kBestellung");
            RegisterColumn((int)Columns.BestandReserviert, "fBestandReserviert");
            RegisterColumn((int)Columns.BestandReserviertEigen, "fBestandReserviertEigen");
        }

        /// <summary>
        /// Adds artikel.Menge to the reservation for this article and order position. Example: an
        /// existing row with Anzahl 2 and an article Menge of 3 is written back with Anzahl 5.
        /// </summary>
        public static void AddReserviert(DatabaseConnector wawi, Common.Artikel artikel, TBestellpos tBestellpos)
        {
            var tReserviert = wawi.Select<TReserviert>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Key, (int) tBestellpos.Id)
                .Where(Columns.Plattform, DraderelPlattform)
                .ExecuteFirst();

            // The new-or-existing decision is kept in isNew because the choice between insert and
            // update is made only after the quantity has been set.
            var isNew = tReserviert == null;
            if (isNew)
            {
                // A new row gets only the three key columns. Bestellung and the two Bestand
                // columns are not set anywhere in this method.
                tReserviert = new TReserviert();
                tReserviert.Artikel = (int) artikel.WawiId;
                tReserviert.Key = (int) tBestellpos.Id;
                tReserviert.Plattform = DraderelPlattform;
            }

            // Menge is cast to decimal and added to the current Anzahl, so repeated calls for the
            // same position accumulate rather than overwrite.
            tReserviert.Anzahl = tReserviert.Anzahl + (decimal) artikel.Menge;

            if (isNew)
            {
                wawi.Insert(tReserviert);
                return;
            }

            // An existing row is written as an update filtered on the same three keys used by the
            // lookup; the id casts truncate to int.
            wawi.Update(tReserviert)
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Key, (int) tBestellpos.Id)
                .Where(Columns.Plattform, DraderelPlattform)
                .Execute();
        }
    }
}
