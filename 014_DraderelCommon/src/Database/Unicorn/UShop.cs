/*
 * Maps the tShop table, one row per shop, holding its marketplace, its name and flags for
 * logistics providers and restorable shops. Static helpers read shops by id, by marketplace or by
 * the logistics flag. They can narrow the result to active shops by loading each shop's settings,
 * and they gather the distinct JTL-Wawi access data across shops. Instances compare and hash by Id
 * alone, so the same shop loaded twice counts as equal.
 */
namespace Draderel.Common.Database.Unicorn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Logging;
    using Interface;

    using Settings;
    using Settings.Access;
    using Utils;
    using Draderel.Utils;

    public sealed class UShop : UnicornTable
    {
        /// <summary>
        /// Builds a new, unsaved instance on each read, always with Id -1, so by Equals every dummy
        /// shop equals every other.
        /// </summary>
        public static UShop DummyShop
        {
            get
            {
                return new UShop { Id = -1, Marketplace = Marketplaces.Dummy };
            }
        }

        public enum Columns
        {
            ID,

            Marketplace,

            Name,

            IsLogistican,

            IsRestoreable,
            /// <summary>
            /// Aliases of ID at index 0, so callers can name the key column either way.
            /// </summary>
            Id = ID,
            ShopId = ID,
        }

        public UShop() : base(typeof(Columns))
        {
        }

        public override string TableName => "tShop";

        /// <summary>
        /// A plain field, not a registered column, so it is neither read from nor written to tShop
        /// here.
        /// </summary>
        public int SuppressMinutes = 60;

        public Marketplaces Marketplace
        {
            get
            {
                // Stored as an integer id and cast to the enum.
                return (Marketplaces) this.GetInt32((int) Columns.Marketplace);
            }

            set
            {
                this[(int) Columns.Marketplace] = value;
            }
        }

        public string Name
        {
            get
            {
                return (string) this[(int) Columns.Name];
            }

            set
            {
                // An empty name is replaced by "Shop " plus the Id as it is at that moment; with
                // Id 7 an empty name becomes "Shop 7".
                this[(int) Columns.Name] = value.HasContent() ? value : $"Shop {this.Id}";
            }
        }

        public bool IsLogistican
        {
            get
            {
                // A null or non-bool value reads as false.
                return this[(int) Columns.IsLogistican] as bool? ?? false;
            }
            set
            {
                this[(int) Columns.IsLogistican] = value;
            }
        }

        public bool IsRestoreable
        {
            get
            {
                return this[(int) Columns.IsRestoreable] as bool? ?? false;
            }

            set
            {
                this[(int) Columns.IsRestoreable] = value;
            }
        }

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int) Columns.ID, "kId");
            this.RegisterColumn((int) Columns.Marketplace, "kMarketplaceId");
            this.RegisterColumn((int) Columns.Name, "cName");
            this.RegisterColumn((int) Columns.IsLogistican, "bIsLogistican");
            this.RegisterColumn((int) Columns.IsRestoreable, "bIsRestoreable");
        }

        public override string ToString()
        {
            // Example: Id 3 with name Main on the dummy marketplace gives Shop[3] "Main" (Dummy).
            return $"Shop[{this.Id}] \"{this.Name}\" ({this.Marketplace})";
        }

        /// <summary>
        /// Records a failure talking to the shop's JTL-Wawi (e.g. a refused login) in the log,
        /// tagged with this shop.
        /// </summary>
        public void ReportJtlError(string message)
        {
            Log.Error("JTL-Wawi: {0}", this, message);
        }

        public ShopBase Convert()
        {
            return new ShopBase
                          {
                              Id = this.Id,
                              Marketplace = this.Marketplace,
                              Name = this.Name
                          };
        }

        public static UShop GetShop(DatabaseConnector unicorn, long id)
        {
            return unicorn.Select<UShop>().Where(Columns.ID, id).ExecuteFirst();
        }

        public static List<ShopBase> GetShopBases(DatabaseConnector unicorn)
        {
            var uShops = unicorn.Select<UShop>().Execute();
            var shops = new List<ShopBase>();
            foreach (var u in uShops)
            {
                shops.Add(u.Convert());
            }
            return shops;
        }

        /// <summary>
        /// An error for a single shop is logged as a warning and that shop is skipped; an error
        /// while listing shops returns what was gathered so far. Accesses whose ToString texts
        /// match after lowercasing and removing spaces count as one, and the first is kept, so
        /// "Server A" and "servera" are the same.
        /// </summary>
        public static List<JTLAccess> GetAllJtlAccesses(DatabaseConnector unicorn, bool includeLogistican = false)
        {
            List<JTLAccess> res = new List<JTLAccess>();
            try
            {
                var shops = GetShops(unicorn, includeLogistican);
                foreach (var shop in shops)
                {
                    try
                    {
                        var settings = ShopSettings.Load(unicorn, shop);
                        if (settings?.JtlAccess != null
                            && !res.Any(x => x.ToString().ToLower().Replace(" ", string.Empty).Equals(settings.JtlAccess.ToString().ToLower().Replace(" ", string.Empty))))
                        {
                            res.Add(settings.JtlAccess);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            return res;
        }

        public static List<UShop> GetShops(DatabaseConnector unicorn, Marketplaces marketplace)
        {
            List<UShop> shops = unicorn.Select<UShop>().Where(Columns.Marketplace, (int)marketplace).Execute();
            return shops;
        }

        public static List<UShop> GetShops(DatabaseConnector unicorn, bool includeLogistican = false)
        {
            if (!includeLogistican)
            {
                // A null flag counts as not a logistics provider, matching the getter's default of
                // false.
                return unicorn.Select<UShop>()
                    .Where(Columns.IsLogistican, false)
                    .WhereRaw("OR", Columns.IsLogistican, "IS NULL")
                    .Execute();
            }

            return unicorn.Select<UShop>()
                .Execute();
        }

        public static List<UShop> GetLogistican(DatabaseConnector unicorn)
        {
            return unicorn.Select<UShop>().Where(Columns.IsLogistican, true).Execute();
        }

        /// <summary>
        /// A failure while listing shops is logged at verbose level and gives an empty list. Shops
        /// whose settings are missing or not active are left out.
        /// </summary>
        public static List<UShop> GetActiveLogistican(DatabaseConnector unicorn)
        {
            var shops = new List<UShop>();
            var uShops = new List<UShop>();
            try
            {
                uShops = GetLogistican(unicorn);
            }
            catch (System.Exception ex)
            {
                Log.Verbose(ex);
            }

            foreach (var uShop in uShops)
            {
                var settings = SettingsConnector.LoadSettings(unicorn, uShop, false);
                if (settings != null && settings.ShopAktiv)
                {
                    shops.Add(uShop);
                }
            }
            return shops;
        }

        /// <summary>
        /// Same filtering as GetActiveLogistican, applied to the shops that GetShops returns.
        /// </summary>
        public static List<UShop> GetActiveShops(DatabaseConnector unicorn, bool includeLogistican = false)
        {
            var shops = new List<UShop>();
            var uShops = new List<UShop>();
            try
            {
                uShops = GetShops(unicorn, includeLogistican);
            }
            catch (System.Exception ex)
            {
                Log.Verbose(ex);
            }

            foreach (var uShop in uShops)
            {
                var settings = SettingsConnector.LoadSettings(unicorn, uShop, false);
                if (settings != null && settings.ShopAktiv)
                {
                    shops.Add(uShop);
                }
            }
            return shops;
        }

        public override bool Equals(object obj)
        {
            var shop = obj as UShop;
            return shop != null && this.Id == shop.Id;
        }

        public override int GetHashCode()
        {
            // Casts the long Id to int; equal Ids give equal hashes, as Equals requires.
            return (int)this.Id;
        }
    }
}
