using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Database.Views {
    /// <summary>
    /// Row of the view vMostErrors: one log message of a shop with the number of log rows that carry it.
    /// </summary>
    public sealed class VMostErrors : UnicornTable {
        public enum Columns {
            ShopId,
            Message,
            Records,
        }

        public VMostErrors() : base(typeof(Columns)) {
        }

        public override string TableName => "vMostErrors";

        public override bool HasId => false;

        public long ShopId => GetInt64((int) Columns.ShopId);

        public string Message => (string) this[(int) Columns.Message];

        public int Records => GetInt32((int) Columns.Records);

        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.ShopId, "kShopId");
            RegisterColumn((int) Columns.Message, "cMessage");
            RegisterColumn((int) Columns.Records, "nRecords");
        }
    }
}
