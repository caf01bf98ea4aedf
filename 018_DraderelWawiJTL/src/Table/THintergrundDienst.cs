/*
 * Reads the tHintergrundDienst settings row. Its flags are stored as integers and exposed as bools
 * through DecodeIntBool, along with the integer nSek. IsEnabled reads the first row and returns
 * its Aktiv flag, treating a missing row as disabled. The properties have no setters.
 */
using System.Linq.Expressions;

using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class THintergrundDienst : WawiTable
    {
        public THintergrundDienst()
         : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tHintergrundDienst";
            }
        }

        /// <summary>
        /// No id column is registered; all fourteen registered columns are settings values.
        /// </summary>
        public override bool HasId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returned as stored in nSek, with no unit conversion done here.
        /// </summary>
        public int Sek
        {
            get
            {
                return GetInt32(0);
            }
        }

        /// <summary>
        /// DecodeIntBool turns the integer in column 1 into a bool, and each flag property below
        /// does the same for its own index.
        /// </summary>
        public bool KeinShop
        {
            get
            {
                return DecodeIntBool(1);
            }
        }

        public bool KundenUpdate
        {
            get
            {
                return DecodeIntBool(2);
            }
        }

        public bool Aktiv
        {
            get
            {
                return DecodeIntBool(3);
            }
        }

        public bool ReDrucken
        {
            get
            {
                return DecodeIntBool(4);
            }
        }

        public bool WebshopAuftrag
        {
            get
            {
                return DecodeIntBool(5);
            }
        }

        public bool KeinEbay
        {
            get
            {
                return DecodeIntBool(6);
            }
        }

        public bool EbaySmall
        {
            get
            {
                return DecodeIntBool(7);
            }
        }

        public bool EbayAuftrag
        {
            get
            {
                return DecodeIntBool(8);
            }
        }

        public bool KeinAmazon
        {
            get
            {
                return DecodeIntBool(9);
            }
        }

        public bool AmazonAuftrag
        {
            get
            {
                return DecodeIntBool(10);
            }
        }

        public bool EbayBestand
        {
            get
            {
                return DecodeIntBool(11);
            }
        }

        public bool Waehrung
        {
            get
            {
                return DecodeIntBool(12);
            }
        }

        public bool Repricer
        {
            get
            {
                return DecodeIntBool(13);
            }
        }

        /// <summary>
        /// The indexes match the Columns enum, so DecodeIntBool(n) reads the column that member n
        /// names.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "nSek");
            base.RegisterColumn(1, "nKeinShop");
            base.RegisterColumn(2, "nKundenupdate");
            base.RegisterColumn(3, "nAktiv");
            base.RegisterColumn(4, "nReDrucken");
            base.RegisterColumn(5, "nWebshopAuftrag");
            base.RegisterColumn(6, "nKeinEbay");
            base.RegisterColumn(7, "nEbaySmall");
            base.RegisterColumn(8, "nEbayAuftrag");
            base.RegisterColumn(9, "nKeinAmazon");
            base.RegisterColumn(10, "nAmazonAuftrag");
            base.RegisterColumn(11, "nEbayBestand");
            base.RegisterColumn(12, "nWaehrung");
            base.RegisterColumn(13, "nRepricer");
        }

        /// <summary>
        /// Only the first row returned counts, and no order is set here. With no row, false is
        /// returned, so callers treat the service as off.
        /// </summary>
        public static bool IsEnabled(DatabaseConnector wawi)
        {
            THintergrundDienst dienst = wawi
                .Select<THintergrundDienst>()
                .ExecuteFirst();

            if (dienst == null)
            {
                return false;
            }

            return dienst.Aktiv;
        }

        public enum Columns
        {
            Sek,
            KeinShop,
            KundenUpdate,
            Aktiv,
            ReDrucken,
            WebshopAuftrag,
            KeinEbay,
            EbaySmall,
            EbayAuftrag,
            KeinAmazon,
            AmazonAuftrag,
            EbayBestand,
            Waehrung,
            Repricer
        }
    }
}
