/*
 * Maps tMedienDateiShop rows, which tie a media file to a shop by integer keys, onto typed
 * properties indexed by the Columns enum. TMedienDatei.AddMedienDateien reads these rows to decide
 * whether a local media file is published in a shop.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table {
    public sealed class TMedienDateiShop : WawiTable {
        public enum Columns {
            MedienDatei,
            Shop,
            Inet,
            DelInet
        }

        public TMedienDateiShop() : base(typeof(Columns)) {
        }

        public override string TableName => "tMedienDateiShop";

        public override bool HasId => false;

        public int MedienDatei {
            get => GetInt32((int) Columns.MedienDatei);
            set => this[(int) Columns.MedienDatei] = value;
        }

        public int Shop {
            get => GetInt32((int) Columns.Shop);
            set => this[(int) Columns.Shop] = value;
        }

        /// <summary>
        /// AddMedienDateien treats a media file as published in a shop only when this column holds
        /// exactly the string y.
        /// </summary>
        public string Inet {
            get => (string) this[(int) Columns.Inet];
            set => this[(int) Columns.Inet] = value;
        }

        public string DelInet {
            get => (string) this[(int) Columns.DelInet];
            set => this[(int) Columns.DelInet] = value;
        }

        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.MedienDatei, @"kMedienDatei");
            RegisterColumn((int) Columns.Shop, @"kShop");
            RegisterColumn((int) Columns.Inet, @"cInet");
            RegisterColumn((int) Columns.DelInet, @"cDelInet");
        }
    }
}
