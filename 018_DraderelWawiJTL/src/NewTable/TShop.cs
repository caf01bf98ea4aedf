/*
 * Maps the tShop table, converts a row to a WawiShop, and creates, finds and removes the shops
 * this program manages. Managed shops are marked by fixed values in cAPIKey and cServerWeb. Their
 * cBenutzerWeb is a fixed prefix followed by the UShop id, which GetUnicornShopId parses back.
 * CreateShop first inserts a placeholder shop when the table is empty. It then inserts the managed
 * shop and links customer groups, languages and optionally categories and articles, each in its
 * own DoCatched call.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TShop : WawiTable, ITransformable<WawiShop>
    {
        #region Tables

        public TShop() : base(typeof (Columns))
        {
        }

        public override string TableName => "tShop";

        /// <summary>
        /// ID and APIKey each get a second name (kShop, draderelShopApiKey) with the same value, so
        /// both names resolve to the same column index.
        /// </summary>
        public enum Columns
        {
            // Id des Shops
            ID,

            // API-Key für Draderel,
            APIKey,

            // Name des Shops als Anzeige im JTL-Wawi (Shop-Name)
            Name,

            // Server im Internet für Draderel: "draderel"
            ServerWeb,

            // Web-Benutzer: "draderel"
            BenutzerWeb,

            // Web-Kennwort: "draderel"
            PasswortWeb,

            // 0=FTP, 1=HTTP PUT auf wawi
            HttpPut,

            // Shopauftragsnummernkreis, der für einen Shop verwendet werden kann.
            ShopAuftragsNr,

            // Shop gesperrt (0 = nein, 1 = ja)
            Gesperrt,
            Firma,
            Angebot,
            Kategorie,
            Typ,
            AlterShop,
            draderelShopApiKey = APIKey, kShop = ID
        }

        public string APIKey
        {
            get => (string) this[(int) Columns.APIKey];
            set => this[(int) Columns.APIKey] = value;
        }

        /// <summary>
        /// The setter passes the name through TextUtils.Cut with a limit of 255 and Points.Dots
        /// before storing it. The other text setters store values as given.
        /// </summary>
        public string Name
        {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = TextUtils.Cut(value, 255, Points.Dots);
        }

        public string ServerWeb
        {
            get => (string) this[(int) Columns.ServerWeb];
            set => this[(int) Columns.ServerWeb] = value;
        }

        public string BenutzerWeb
        {
            get => (string) this[(int) Columns.BenutzerWeb];
            set => this[(int) Columns.BenutzerWeb] = value;
        }

        public string PasswortWeb
        {
            get => (string) this[(int) Columns.PasswortWeb];
            set => this[(int) Columns.PasswortWeb] = value;
        }

        /// <summary>
        /// HttpPut, ShopAuftragsNr, Gesperrt, Angebot and Typ are byte properties read with
        /// GetByte, so only values from 0 to 255 can be assigned.
        /// </summary>
        public byte HttpPut
        {
            get => GetByte((int) Columns.HttpPut);
            set => this[(int) Columns.HttpPut] = value;
        }

        public byte ShopAuftragsNr
        {
            get => GetByte((int) Columns.ShopAuftragsNr);
            set => this[(int) Columns.ShopAuftragsNr] = value;
        }

        public byte Gesperrt
        {
            get => GetByte((int) Columns.Gesperrt);
            set => this[(int) Columns.Gesperrt] = value;
        }

        public int Firma
        {
            get => GetInt32((int) Columns.Firma);
            set => this[(int) Columns.Firma] = value;
        }

        public byte Angebot
        {
            get => GetByte((int) Columns.Angebot);
            set => this[(int) Columns.Angebot] = value;
        }

        public int Kategorie
        {
            get => GetInt32((int) Columns.Kategorie);
            set => this[(int) Columns.Kategorie] = value;
        }

        public byte Typ
        {
            get => GetByte((int) Columns.Typ);
            set => this[(int) Columns.Typ] = value;
        }

        public int AlterShop
        {
            get => GetInt32((int) Columns.AlterShop);
            set => this[(int) Columns.AlterShop] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kShop");
            RegisterColumn((int) Columns.APIKey, "cAPIKey");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.ServerWeb, "cServerWeb");
            RegisterColumn((int) Columns.BenutzerWeb, "cBenutzerWeb");
            RegisterColumn((int) Columns.PasswortWeb, "cPasswortWeb");
            RegisterColumn((int) Columns.HttpPut, "nHttpPut");
            RegisterColumn((int) Columns.ShopAuftragsNr, "nShopAuftragsNr");
            RegisterColumn((int) Columns.Gesperrt, "nGesperrt");
            RegisterColumn((int) Columns.Firma, "kFirma");
            RegisterColumn((int) Columns.Angebot, "nAngebot");
            RegisterColumn((int) Columns.Kategorie, "kKategorie");
            RegisterColumn((int) Columns.Typ, "nTyp");
            RegisterColumn((int) Columns.AlterShop, "kAlterShop");
        }

        #endregion

        /// <summary>
        /// These values identify managed shops. CreateShop writes them, FindAllUnicornShops filters
        /// on the API key and server values, and GetUnicornShopId strips the prefix from
        /// BenutzerWeb.
        /// </summary>
        public static string draderelShopApiKey => "draderel";
        public static string draderelShopServerWeb => "draderel";
        public static string draderelShopBenutzerWebPrefix => "DO_NOT_CHANGE_";
        public static string draderelShopPasswortWeb => "draderel";

        /// <summary>
        /// Only the row id and the name are copied into the WawiShop.
        /// </summary>
        public WawiShop Convert()
        {
            var transform = new WawiShop();
            transform.WawiId = this.Id;
            transform.Name = this.Name;
            return transform;
        }

        /// <summary>
        /// Probes ids 1 through 199 with one query each and returns the first id that exists, or 0
        /// when none of them does. Ids outside that range are not probed.
        /// </summary>
        public static long GetStandard(DatabaseConnector wawi)
        {
            for (var i = 1; i < 200; i++)
            {
                var tShop = wawi.Select<TShop>().Where(Columns.ID, i).ExecuteFirst();
                if (tShop != null) return tShop.Id;
            }

            return 0;
        }

        public static WawiShop CreateShop(DatabaseConnector wawi, string name, ShopSettings shopSettings, UShop shop, bool addAllArtikelToShop = false)
        {
            try
            {
                // The placeholder shop is inserted only when tShop has no rows. Any exception in
                // this block is logged as a warning and does not stop the managed shop from being
                // created below.
                if (wawi.AggregateFunction<TShop>().Count(Columns.ID).ExecuteInt64() == 0)
                {
                    // Placeholder values are all unknown markers with Gesperrt 1 and Typ 0. The
                    // company comes from shopSettings.JtlAccess.Company via Convert.ToInt32, which
                    // throws if the value cannot be converted, and the surrounding catch logs
                    // that.
                    var defaultShop = new TShop
                    {
                        APIKey = "unknown",
                        Name = "Dummyshop",
                        ServerWeb = "unknown",
                        BenutzerWeb = "unknown",
                        PasswortWeb = "unknown",
                        HttpPut = 1,
                        ShopAuftragsNr = 0,
                        Gesperrt = 1,
                        Firma = System.Convert.ToInt32(shopSettings.JtlAccess.Company),
                        Angebot = 0,
                        Kategorie = 0,
                        Typ = 0
                    };
                    // The row is inserted before the linking calls, which receive this shop
                    // object.
                    wawi.Insert(defaultShop);

                    // Each linking step runs in its own DoCatched call, so the steps are attempted
                    // one after another independently.
                    ExceptionUtils.DoCatched(() => { TShopKundenGruppe.SetGroupsToShop(wawi, defaultShop); }, false);
                    ExceptionUtils.DoCatched(() => { TShopSprache.SetSprachenToShop(wawi, defaultShop); }, false);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            try
            {
                // The managed shop differs from the placeholder in its marker values and in Typ 3.
                // BenutzerWeb is the prefix plus shop.Id, for example DO_NOT_CHANGE_42 for id 42.
                var tShop = new TShop
                {
                    APIKey = draderelShopApiKey,
                    Name = name,
                    ServerWeb = draderelShopServerWeb,
                    BenutzerWeb = draderelShopBenutzerWebPrefix + shop.Id,
                    PasswortWeb = draderelShopPasswortWeb,
                    HttpPut = 1,
                    ShopAuftragsNr = 0,
                    Gesperrt = 1,
                    Firma = System.Convert.ToInt32(shopSettings.JtlAccess.Company),
                    Angebot = 0,
                    Kategorie = 0,
                    Typ = 3
                };
                wawi.Insert(tShop);

                ExceptionUtils.DoCatched(() => { TShopKundenGruppe.SetGroupsToShop(wawi, tShop); }, false);
                ExceptionUtils.DoCatched(() => { TShopSprache.SetSprachenToShop(wawi, tShop); }, false);

                // When addAllArtikelToShop is set, categories are added before articles, and both
                // steps use the id of the inserted shop.
                if (addAllArtikelToShop)
                {
                    ExceptionUtils.DoCatched(() => { Unicorn.AddKategorieShop(wawi, tShop.Id); }, false);
                    ExceptionUtils.DoCatched(() => { Unicorn.AddArtikelShop(wawi, tShop.Id); }, false);
                }

                // Any exception from building, inserting or converting the shop is logged and
                // yields null, so callers have to handle a null result.
                return tShop.Convert();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
                return null;
            }
        }

        /// <summary>
        /// Removes category, article and customer-group links before deleting the shop row itself,
        /// each in its own DoCatched call so the later steps are still attempted. Language links
        /// are not removed here.
        /// </summary>
        public void DeleteShop(DatabaseConnector wawi)
        {
            ExceptionUtils.DoCatched(() => { TKategorieShop.DeleteAllKategorie(wawi, this); }, false);
            ExceptionUtils.DoCatched(() => { TArtikelShop.DeleteAllArtikel(wawi, this); }, false);
            ExceptionUtils.DoCatched(() => { TShopKundenGruppe.DeleteAllKundengruppen(wawi, this); }, false);
            ExceptionUtils.DoCatched(() => { wawi.Delete<TShop>().Where(Columns.ID, this.Id).Execute(); }, false);
        }
        
        /// <summary>
        /// Matches on the API key and server values only, not on the BenutzerWeb prefix.
        /// </summary>
        public static List<TShop> FindAllUnicornShops(DatabaseConnector wawi)
        {
            return wawi.Select<TShop>()
                .Where(Columns.APIKey, draderelShopApiKey)
                .Where(Columns.ServerWeb, draderelShopServerWeb)
                .Execute();
        }

        /// <summary>
        /// Recovers the UShop id from BenutzerWeb case-insensitively. Example: DO_NOT_CHANGE_42
        /// becomes "do_not_change_42", removing the prefix leaves "42", and ExtractDigitsToInt
        /// gives 42. A null shop, an empty BenutzerWeb, a missing prefix, nothing after the prefix,
        /// or any exception returns 0.
        /// </summary>
        public static int GetUnicornShopId(TShop tShop)
        {
            try
            {
                if (tShop == null) return 0;
                if (!TextUtils.HasContent(tShop.BenutzerWeb)) return 0;
                if (!tShop.BenutzerWeb.ToLower().StartsWith(draderelShopBenutzerWebPrefix.ToLower())) return 0;
                var benutzerWeb = tShop.BenutzerWeb.ToLower().Replace(draderelShopBenutzerWebPrefix.ToLower(), string.Empty);
                if (!TextUtils.HasContent(benutzerWeb)) return 0;
                return System.Convert.ToInt32(TextUtils.ExtractDigitsToInt(benutzerWeb));
            }
            catch
            {
                return 0;

            }
        }
    }
}
