/*
 * Maps the tBinariesShop table, which holds one binary blob and a version string per shop and key,
 * and offers static helpers to save and load it. Both helpers find the row by shop id and key and
 * take the first match.
 */
using Draderel.Common.Interface;

namespace Draderel.Common.Database.Unicorn
{
    public sealed class UBinariesShop : UnicornTable
    {
        /// <summary>
        /// Each value is the column index used by the indexer and by RegisterColumns, so the two
        /// must stay in step.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            ShopId = 1,
            Key = 2,
            Binary = 3,
            Version = 4
        }

        public override string TableName
        {
            get { return "tBinariesShop"; }
        }

        /// <summary>
        /// Write-only and typed as int, so the helpers cast the long shop.Id before assigning it.
        /// </summary>
        private int ShopId
        {
            set { this[(int)Columns.ShopId] = value; }
        }

        private string Key
        {
            get { return (string)this[(int)Columns.Key]; }
            set { this[(int)Columns.Key] = value; }
        }

        private byte[] Binary
        {
            get { return (byte[])this[(int)Columns.Binary]; }
            set { this[(int)Columns.Binary] = value; }
        }

        private string Version
        {
            get { return (string)this[(int)Columns.Version]; }
            set { this[(int)Columns.Version] = value; }
        }

        public UBinariesShop() : base(typeof(Columns))
        {
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Key, "cKey");
            RegisterColumn((int)Columns.Binary, "xBinary");
            RegisterColumn((int)Columns.Version, "cVersion");
        }

        /// <summary>
        /// Works as an upsert: it reuses the existing row for the shop and key, or builds a new one
        /// carrying both. In either case Version and Binary are overwritten before Save.
        /// </summary>
        public static void SaveBinary(DatabaseConnector unicorn, UShop shop, Binary binary)
        {
            var model = unicorn.Select<UBinariesShop>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Key, binary.Key)
                .ExecuteFirst();

            if (model == null)
            {
                model = new UBinariesShop();
                model.ShopId = (int)shop.Id;
                model.Key = binary.Key;
            }
            model.Version = binary.Version;
            model.Binary = binary.BinaryBytes;
            unicorn.Save(model);
        }

        /// <summary>
        /// Never returns null. When no row exists, it builds a Binary from an unsaved blank model,
        /// so Version and BinaryBytes are whatever an empty model's columns hold.
        /// </summary>
        public static Binary LoadBinary(DatabaseConnector unicorn, UShop shop, string binarykey)
        {
            var model = unicorn.Select<UBinariesShop>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Key, binarykey)
                .ExecuteFirst();

            if (model == null)
            {
                model = new UBinariesShop();
                model.ShopId = (int)shop.Id;
                model.Key = binarykey;
            }

            // ShopId is returned as the string form of shop.Id, while Shop carries the converted
            // shop object.
            return new Binary
            {
                ShopId = shop.Id.ToString(),
                Key = model.Key,
                Shop = shop.Convert(),
                Version = model.Version,
                BinaryBytes = model.Binary
            };
        }
    }
}
