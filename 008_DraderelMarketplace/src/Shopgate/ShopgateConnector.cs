/*
 * Connects one shop to the Shopgate merchant API. Articles, variants and categories go out as
 * nested form-encoded POSTs, orders come back page by page and are mapped onto order, customer and
 * item types, and shipping and cancellation updates are pushed back. OnCreate must run before any
 * call, because it loads the API key, customer number and shop number that sign and address each
 * request. Every call passes through the Request overloads, which flatten parameters with
 * PrepareValue and PrepareString, sign with a timestamp token, parse the JSON error code, log it
 * and retry internal errors. Tax keys map both ways through dictionaries built in the constructor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Draderel.Common.Database.Sex;
using Draderel.Common.Database.Unicorn;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Threading;
using System.Web;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;
using Draderel.Common.Settings.Attributes;
using Draderel.Wawi.JTL;
using Draderel.Common.Utils;
using Draderel.Common.Logging;
using Draderel.Utils;
using System.IO;
using Draderel.Common.Database;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Enums;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Settings.Access;
using System.Net.Http;
using Draderel.Common;
using Draderel.Marketplace.Shopgate.Json_Objects;
using Draderel.Marketplace.Shopgate.Json_Objects.Categories;
using Draderel.Marketplace.Shopgate.Json_Objects.Orders;
using Category = Draderel.Marketplace.Shopgate.Json_Objects.Categories.Category;

namespace Draderel.Marketplace.Shopgate
{
    public class ShopgateConnector : MediaUploadMarketplaceConnector
    {
        /// <summary>
        /// Fixed first segment of the string that GenerateToken hashes. Each request's auth token
        /// is computed from it together with the customer number, the timestamp and the API key, so
        /// changing it changes every signature sent.
        /// </summary>
        private const string tokenPraefix = "SMA";
        /// <summary>
        /// Header names added to every request in the core Request overload. The user header
        /// carries "&lt;customerNumber&gt;-&lt;timestamp&gt;" and the token header carries the
        /// SHA-1 of the prefixed string built from that same timestamp.
        /// </summary>
        private const string headerKeyUser = "X-Shopgate-Auth-User";
        private const string headerKeyToken = "X-Shopgate-Auth-Token";
        /// <summary>
        /// Live and playground endpoints. usePlayground chooses between them on each request, and
        /// the same flag also widens the order import window in Bestellungen to 365 days.
        /// </summary>
        private const string apiHost = "https://api.shopgate.com/merchant";
        private const string apiHostPg = "https://api.shopgatepg.com/merchant";
        /// <summary>
        /// Page size for get_orders. The paging loop in Bestellungen adds it to the offset the API
        /// returns each round. It also feeds BatchSize, so the base class's batch size and the
        /// order page size stay equal at 100.
        /// </summary>
        private const int orderLimit = 100;

        /// <summary>
        /// Enum für verschiedenste Rückgabewerte der API
        /// </summary>
        public enum Success
        {
            /// <summary>
            /// Ausführung erfolgreich.
            /// </summary>
            Success = 0,
            /// <summary>
            /// Befehl nicht bekannt.
            /// </summary>
            UnknownAction = 101,
            /// <summary>
            /// Kundennummer nicht angegeben.
            /// </summary>
            ShopNumberNotSet = 103,
            /// <summary>
            /// Der Händler nicht in der Datenbank gefunden.
            /// </summary>
            MerchantNotFound = 110,
            /// <summary>
            /// Shop konnte nicht gefunden werden.
            /// </summary>
            ShopNotFound = 113,
            /// <summary>
            /// Parameter fehlt.
            /// </summary>
            MissingParameter = 118,
            /// <summary>
            /// shipping_service_id existiert nicht.
            /// </summary>
            ShipIdNotExists = 119,
            /// <summary>
            /// Parameter hat falschen Typ.
            /// </summary>
            ParameterWrongType = 123,
            /// <summary>
            /// Fehler beim Löschen von Artikel.
            /// </summary>
            ErrorDeleteItem = 129,
            /// <summary>
            /// Kategorie existiert bereits.
            /// </summary>
            CategoryAlreadyExist = 142,
            /// <summary>
            /// Fehler beim Löschen von ItemCategorieMapping.
            /// </summary>
            ErrorDeleteItemCatMapping = 147,
            /// <summary>
            /// Datei konnte von Server nicht erreicht werden.
            /// </summary>
            ErrorImageDownload = 149,
            /// <summary>
            /// Kategorieid wird bereits von einer anderen Kategorie verwendet.
            /// </summary>
            CategoryNumberAlreadyExists2 = 151,
            /// <summary>
            /// Fehler in BatchElemente.
            /// </summary>
            ErrorBatchElement = 166,
            /// <summary>
            /// Es ist ein Limit an Elementen vorhanden.
            /// </summary>
            TooManyElements = 167,
            /// <summary>
            /// Bestellung nicht gefunden.
            /// </summary>
            OrderNotFound = 201,
            /// <summary>
            /// Bestellung nicht im Holdzustand.
            /// </summary>
            OrderNotHold = 202,
            /// <summary>
            /// Bestellung bereits komplett verschickt.
            /// </summary>
            OrderAlreadyCompleted = 203,
            /// <summary>
            /// Bestellung ist bereits als verschickt markiert.
            /// </summary>
            ShipStatusAlreadyCompleted = 204,
            /// <summary>
            /// Die Kategorie wurde nicht gefunden.
            /// </summary>
            CategoryNotFound = 205,
            /// <summary>
            /// Der Artikel wurde nicht gefunden.
            /// </summary>
            ItemNotFound = 206,
            /// <summary>
            /// Währung nicht gefunden.
            /// </summary>
            CurrencyNotFound = 207,
            /// <summary>
            /// Es wurde keine Kategorie mit dieser ID gefunden.
            /// </summary>
            ParentCategoryNotFound = 212,
            /// <summary>
            /// Die angegebene CategorieID wird bereits von einer anderen verwendet.
            /// </summary>
            CategoryNumberAlreadyExists = 216,
            /// <summary>
            /// Child Items können nicht zu Categorien gemapped werden.
            /// </summary>
            ChildCannotMap = 217,
            /// <summary>
            /// Das Parent Item wurde nicht gefunden.
            /// </summary>
            ParentNotFound = 220,
            /// <summary>
            /// Das Item exestiert bereits.
            /// </summary>
            ItemAlreadyExist = 221,
            /// <summary>
            /// Die Bestellung wurde bereits gecancelled.
            /// </summary>
            OrderAlreadyCancelled = 222,
            /// <summary>
            /// Cancelled contains invalid Items.
            /// </summary>
            CancelInvalidItems = 223,
            /// <summary>
            /// Cancelled contains bad quantities.
            /// </summary>
            CancelInvalidItemQty = 224,
            /// <summary>
            /// Versandkosten wurden bereits gecanceled.
            /// </summary>
            ShippingCostAlreadyCancelled = 225,
            /// <summary>
            /// Cancellation argument(s) ungültig. Falsches Paramterkombination.
            /// </summary>
            CancelInvalidArguments = 226,
            /// <summary>
            /// Authorization nicht gesetzt.
            /// </summary>
            AuthNotSet = 400,
            /// <summary>
            /// Authorization User nicht gesetzt oder falsches Format.
            /// </summary>
            AuthUserInvalid = 401,
            /// <summary>
            /// Authorization Passwort nicht gesetzt.
            /// </summary>
            AuthPassInvalid = 402,
            /// <summary>
            /// Interner Fehler beim Speichern aufgetreten.
            /// </summary>
            InternalErrorSaving = 803,
            /// <summary>
            /// Interner Fehler beim Löschen.
            /// </summary>
            InternalErrorDeleting = 804,
            /// <summary>
            /// Unbekannter Fehler.
            /// </summary>
            UnknownError = 999
        }

        /// <summary>
        /// Ties the base class's batch size to orderLimit. Raising one raises the other.
        /// </summary>
        protected override int BatchSize => orderLimit;

        /// <summary>
        /// Beinhaltet die Steuers ätze in den Backends.
        /// </summary>
        private readonly Dictionary<int, Steuer> schluesselSteuerMapping = new Dictionary<int, Steuer>();
        /// <summary>
        /// Beinhaltet die MWST-Schlüssel der Standarteinstellungen.
        /// </summary>
        private readonly Dictionary<Steuer, int> steuerSchluesselMapping = new Dictionary<Steuer, int>();
        /// <summary>
        /// When true, requests go to apiHostPg instead of apiHost, and Bestellungen looks back 365
        /// days regardless of the configured period.
        /// </summary>
        private bool usePlayground = false;

        /// <summary>
        /// Credentials filled by OnCreate. ValidateCredentials overwrites all three with the values
        /// it tests, so later requests on the same instance use whatever was validated last.
        /// </summary>
        private string apiKey;
        private string customerNumber;
        private string shopNumber;
        /// <summary>
        /// Null until OnCreate runs. AddBestellungen reads UsePaypalAdress from it on every page,
        /// so order import fails with a null reference if OnCreate was skipped.
        /// </summary>
        private ShopgateShopSettings shopgateSettings;
        /// <summary>
        /// Reloaded from settings at the start of each AddBestellungen call. When true and an
        /// order's payment_group is "paypal" in any case, the delivery name and address come from
        /// payment_infos instead of delivery_address.
        /// </summary>
        private bool useZaLieferadresse = true;

        /// <summary>
        /// Fills the tax-key-to-rate map, derives the reverse map from it, and replaces the base's
        /// supported payment methods with exactly the seven values MapZahlungsart can return. If a
        /// key or a Steuer value is added here, SteuerBackMapp and the tax switch in GetArtikel
        /// must be extended to match, or rates silently fall back to 19 percent or Undefined.
        /// </summary>
        public ShopgateConnector(UShop shop) : base(shop, "Shopgate", Features.Articles_Add, Features.Kategorien, Features.Orders, Features.Set_Shipped, Features.Stornos_Set)
        {
            // Keys are the tax keys used by SteuerBackMapp and by the string switch in GetArtikel.
            // Key -1 maps to Steuer.Undefined, so GetArtikel's fallback key still finds an entry
            // instead of throwing.
            schluesselSteuerMapping[1] = Steuer.MwSt19;
            schluesselSteuerMapping[2] = Steuer.MwSt7;
            schluesselSteuerMapping[3] = Steuer.NoMwSt;
            schluesselSteuerMapping[4] = Steuer.MwSt10P7;
            schluesselSteuerMapping[10] = Steuer.MwSt10;
            schluesselSteuerMapping[11] = Steuer.MwSt12;
            schluesselSteuerMapping[12] = Steuer.MwSt20;
            schluesselSteuerMapping[-1] = Steuer.Undefined;

            // Builds the reverse map used by BuildArtikelParameters. All eight Steuer values are
            // distinct, so no key is overwritten. An article whose MwSt is missing from this map
            // makes the lookup there throw KeyNotFoundException, which ends the whole batch build.
            foreach (int schluessel in schluesselSteuerMapping.Keys)
            {
                steuerSchluesselMapping[schluesselSteuerMapping[schluessel]] = schluessel;
            }

            // Cleared first so only these seven methods remain supported, whatever the base
            // constructor put in the list.
            SupportedZahlungsarten.Clear();
            SupportedZahlungsarten.Add(Zahlungsart.Vorkasse);
            SupportedZahlungsarten.Add(Zahlungsart.Kreditkarte);
            SupportedZahlungsarten.Add(Zahlungsart.Rechnung);
            SupportedZahlungsarten.Add(Zahlungsart.Lastschrift);
            SupportedZahlungsarten.Add(Zahlungsart.Nachnahme);
            SupportedZahlungsarten.Add(Zahlungsart.PayPal);
            SupportedZahlungsarten.Add(Zahlungsart.Shopgate);
        }

        /// <summary>
        /// Must run before any request. It loads this shop's settings, converts its Access block to
        /// ShopgateAccess and copies the three credentials that Request uses for shop_number, the
        /// user header and the token.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            shopgateSettings = ((SettingsBase)SettingsConnector.LoadSettings(unicorn, Shop, false)).To<ShopgateShopSettings>();
            ShopgateAccess access = shopgateSettings.Access.To<ShopgateAccess>();
            apiKey = access.ApiKey;
            customerNumber = access.CustomerNumber;
            shopNumber = access.ShopNumber;
        }

        /// <summary>
        /// Sends all tasks in one batch call and reports a result back to each task. A parent with
        /// variants is followed in the parameter list by one entry per child variant. Those
        /// children have no task of their own, so only the parent task receives a success or an
        /// error for the group.
        /// </summary>
        protected override void UploadArtikel(UploadType type, List<ResultTask<Artikel>> artikelList)
        {
            // Any upload type other than Add is sent as an update.
            string method = type == UploadType.Add ? "batch_add_items" : "batch_update_items";

            List<Dictionary<string, object>> artikelParametersList = new List<Dictionary<string, object>>();
            foreach (var task in artikelList)
            {
                var item = task.Item;
                var artikelParameters = BuildArtikelParameters(item);
                artikelParametersList.Add(artikelParameters);
                // Each child is built with BuildArtikelParameters as well. That call gives it a
                // "parentId-index" item_number and a parent_item_number that points at the parent
                // entry placed just before it in this list.
                if (item.IsVako)
                {
                    foreach (var cur in item.VakoArtikel)
                    {
                        var vakoParameters = BuildArtikelParameters(cur);
                        artikelParametersList.Add(vakoParameters);
                    }
                }
            }

            RequestResult result = Request(method, artikelParametersList);

            if (result == null)
                foreach (var task in artikelList)
                {
                    ExceptionUtils.DoCatched(() => UArtikel.Error(unicorn, Shop, task.Item, new ItemError("See Error log", false).ToList()), false, Log.LogLevel.Warning);
                    task.OnError(new ItemError("See error log", false).ToList());
                }
            else
            {
                try
                {
                    // The same response body is read two ways. Error supplies the top-level code,
                    // text and item_number, while ErrorResponse supplies the errors array iterated
                    // below. When ErrorResponse is null, errors stays null and topError decides
                    // every task.
                    Dictionary<long, Error> errors = null;
                    Error topError = JsonConvert.DeserializeObject<Error>(result.Message);
                    ErrorResponse parsed = JsonConvert.DeserializeObject<ErrorResponse>(result.Message);
                    if (parsed != null)
                    {
                        errors = new Dictionary<long, Error>();
                        foreach (Error error in parsed.errors)
                        {
                            // Resolves which WawiId an error belongs to by trying, in order: the
                            // top-level item_number as a long, the element's item_number, and then
                            // the part before "-" of either one. For a variant number "4711-2" the
                            // first two attempts fail and the substring yields 4711, the parent's
                            // id. If every attempt fails, the key stays 0.
                            long item_number = 0;
                            try
                            {
                                item_number = long.Parse(topError.item_number);
                            }
                            catch
                            {
                                try
                                {
                                    item_number = Convert.ToInt64(error.item_number);
                                }
                                catch
                                {
                                    if ((topError.item_number ?? error.item_number).Contains("-"))
                                        try
                                        {
                                            item_number = Convert.ToInt64(topError.item_number.Substring(0, topError.item_number.IndexOf("-")));
                                        }
                                        catch
                                        {
                                            if (error.item_number.Contains("-"))
                                                try
                                                {
                                                    item_number = Convert.ToInt64(error.item_number.Substring(0, error.item_number.IndexOf("-")));
                                                }
                                                catch
                                                {
                                                }
                                        }
                                }
                            }
                            // Keyed by the resolved id, so a later error with the same id
                            // overwrites an earlier one. The stored value is the top-level Error
                            // object.
                            errors[item_number] = topError;
                        }
                    }

                    // When an errors map exists, each task is matched by its WawiId, and a task
                    // with no entry counts as successful. Without a map, topError decides for
                    // every task: null means success, and anything else fails all of them.
                    foreach (var task in artikelList)
                    {
                        Error usedError = topError;
                        if (errors != null)
                            usedError = errors.Get(task.Item.WawiId);
                        if (usedError == null)
                        {
                            // The shop id written back matches the item_number that
                            // BuildArtikelParameters sent. It is the WawiId, or for a variant
                            // "parentId-index" using the position in the parent's VakoArtikel
                            // list. For example, the third variant of parent 4711 becomes
                            // "4711-2". Reordering that list changes the ids.
                            string item_number = task.Item.WawiId.ToString();
                            if (task.Item is VakoArtikel)
                                item_number = task.Item.Parent.WawiId + "-" + task.Item.Parent.VakoArtikel.IndexOf((VakoArtikel)task.Item);
                            ExceptionUtils.DoCatched(() => task.Item.ShopId = item_number, false, Log.LogLevel.Warning);
                            task.OnSuccess(item_number);
                        }
                        else
                        {
                            // The response's numeric code and text become a single ItemError typed
                            // "article". It is recorded on the article through UArtikel.Error and
                            // also handed to the task's OnError.
                            ItemError itemError = new ItemError((int)usedError.error, usedError.error_text, null, "article", false);
                            ExceptionUtils.DoCatched(() => UArtikel.Error(unicorn, Shop, task.Item, itemError.ToList()), false, Log.LogLevel.Warning);
                            task.OnError(itemError.ToList());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while parsing or matching fails the whole batch. The exception
                    // itself is attached as the error of every task, including tasks that the API
                    // may have accepted.
                    foreach (var task in artikelList)
                    {
                        ExceptionUtils.DoCatched(() => UArtikel.Error(unicorn, Shop, task.Item, new ItemError(ex, false).ToList()), false, Log.LogLevel.Warning);
                        task.OnError(new ItemError(ex, false).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Turns a tax key into the percent sent as tax_percent, and must agree with the key table
        /// in the constructor. Unknown keys fall back to 19. This includes -1, which is what
        /// Steuer.Undefined maps to, so an undefined rate is uploaded as 19 percent.
        /// </summary>
        private double SteuerBackMapp(int schluessel)
        {
            switch (schluessel)
            {
                case 1: return 19;
                case 2: return 7;
                case 3: return 0;
                case 4: return 10.7;
                case 10: return 10;
                case 11: return 12;
                case 12: return 20;
                default: return 19;
            }
        }

        private Dictionary<string, object> BuildArtikelParameters(Artikel artikel)
        {
            var artikelParameters = new Dictionary<string, object>();

            artikelParameters["name"] = artikel.Name;
            // Variants take their currency from the parent and get "parentId-index" as their
            // number. UploadArtikel, DeleteArtikel and the error-id parsing in UploadArtikel all
            // rely on this same format.
            if (artikel is VakoArtikel)
            {
                artikelParameters["item_number"] = artikel.Parent.WawiId + "-" + artikel.Parent.VakoArtikel.IndexOf((VakoArtikel)artikel);
                artikelParameters["currency"] = artikel.Parent.EAMapping;
            }
            else
            {
                artikelParameters["item_number"] = artikel.WawiId;
                artikelParameters["currency"] = artikel.EAMapping;
            }

            // The rate sent is always one of SteuerBackMapp's seven values. For example, MwSt7
            // maps to key 2 and is sent as 7.00, while MwSt10P7 maps to key 4 and is sent as
            // 10.70.
            artikelParameters["tax_percent"] = SteuerBackMapp(steuerSchluesselMapping[artikel.MwSt]);
            // Starts as the article price, or the 999999.99 placeholder when the price is zero or
            // negative. The branches below may replace it with another price.
            artikelParameters["unit_amount_with_tax"] = (artikel.Preis <= 0 ? 999999.99m : artikel.Preis);

            // Chooses which price is shown as current and which as old. A reduced price below
            // Preis is sent as the price, with Preis as the old price. Otherwise a UVP above Preis
            // becomes the old price. Example: Preis 20 and PreisReduziert 15 give a unit price of
            // 15 and an old price of 20. Preis 20, no reduction and PreisUvp 25 give 20 and 25.
            if (artikel.PreisReduziert > 0)
            {
                if (artikel.PreisReduziert < artikel.Preis)
                {
                    artikelParameters["old_unit_amount_with_tax"] = artikel.Preis;
                    artikelParameters["unit_amount_with_tax"] = artikel.PreisReduziert;
                }
                else
                {
                    if (artikel.PreisUvp > 0)
                    {
                        if (artikel.PreisUvp > artikel.Preis)
                        {
                            artikelParameters["old_unit_amount_with_tax"] = artikel.PreisUvp;
                            artikelParameters["unit_amount_with_tax"] = artikel.Preis;
                        }
                    }
                    else
                    {
                        artikelParameters["unit_amount_with_tax"] = artikel.Preis;
                    }
                }
            }
            else
            {
                if (artikel.PreisUvp > 0)
                {
                    if (artikel.PreisUvp > artikel.Preis)
                    {
                        artikelParameters["old_unit_amount_with_tax"] = artikel.PreisUvp;
                        artikelParameters["unit_amount_with_tax"] = artikel.Preis;
                    }
                    else
                    {
                        artikelParameters["unit_amount_with_tax"] = artikel.Preis;
                    }
                }
                else
                {
                    artikelParameters["unit_amount_with_tax"] = artikel.Preis;
                }
            }

            // Reads the chosen price back as a double, with 0 passed as the fallback for a failed
            // conversion. This lets the check below catch a non-positive result from any branch,
            // not only a non-positive Preis.
            double tmp = TextUtils.CatchParseErrors(artikelParameters["unit_amount_with_tax"], Convert.ToDouble, 0);

            // Articles without a usable price stay listed but cannot be ordered, and they are sent
            // with the 999999.99 placeholder. The price attribute is added to the article's own
            // attribute list, which is read again further down when properties are built.
            if (!artikel.HasPrice || artikel.Preis <= 0 || tmp <= 0)
            {
                artikelParameters["is_not_orderable"] = true;
                ArtikelAttribut attributeAufAnfrage = new ArtikelAttribut { Titel = Constants.Price, Wert = Constants.AufAnfrage };
                artikel.ArtikelAttribute.Add(attributeAufAnfrage);
                artikelParameters["unit_amount_with_tax"] = 999999.99;
            }

            // Both spellings of the attribute key are checked. The values ja, true or 1, in any
            // case and with surrounding spaces, mark the item as not orderable. Any other value
            // leaves the flag as it was set earlier.
            if (artikel.FunktionsAttribute.ContainsKey("unverkaeuflich"))
            {
                if (artikel.FunktionsAttribute["unverkaeuflich"].ToLower().Trim().Equals("ja") ||
                    artikel.FunktionsAttribute["unverkaeuflich"].ToLower().Trim().Equals("true") ||
                    artikel.FunktionsAttribute["unverkaeuflich"].ToLower().Trim().Equals("1"))
                {
                    artikelParameters["is_not_orderable"] = true;
                }
            }

            if (artikel.FunktionsAttribute.ContainsKey("unverkäuflich"))
            {
                if (artikel.FunktionsAttribute["unverkäuflich"].ToLower().Trim().Equals("ja") ||
                    artikel.FunktionsAttribute["unverkäuflich"].ToLower().Trim().Equals("true") ||
                    artikel.FunktionsAttribute["unverkäuflich"].ToLower().Trim().Equals("1"))
                {
                    artikelParameters["is_not_orderable"] = true;
                }
            }

            var categories = new List<object>();
            // Only categories uploaded to the marketplace are referenced, so a product is never
            // linked to a category that was never sent.
            foreach (Kategorie kategorie in artikel.Kategorien)
            {
                if (UKategorie.GetFromWawiId(unicorn, Shop, kategorie, StatusValue.Uploaded) != null)
                    categories.Add(kategorie.WawiId);
            }
            artikelParameters["category_numbers"] = categories;
            // item_number_public carries the visible article number, while item_number carries the
            // WawiId or variant id used for matching.
            artikelParameters["item_number_public"] = artikel.ArtikelNummer;
            // Falls back to the ManufacturerUnknown constant when there is no manufacturer or its
            // name is empty.
            artikelParameters["manufacturer"] = ((artikel.Hersteller == null || !artikel.Hersteller.Name.HasContent()) ? Constants.ManufacturerUnknown : artikel.Hersteller.Name);
            artikelParameters["description"] = HtmlUtils.ReplaceNewLine(artikel.Beschreibung).Trim();

            if (artikel.Mpn.HasContent())
            {
                artikelParameters["manufacturer_item_number"] = artikel.Mpn;
            }

            // Uses the same ja/true/1 rule as the unsellable check. Unlike that check, the flag is
            // always written, with false when the attribute is absent or has any other value.
            if (artikel.FunktionsAttribute.ContainsKey("versandkostenfrei"))
            {
                if (artikel.FunktionsAttribute["versandkostenfrei"].ToLower().Trim().Equals("ja") ||
                    artikel.FunktionsAttribute["versandkostenfrei"].ToLower().Trim().Equals("true") ||
                    artikel.FunktionsAttribute["versandkostenfrei"].ToLower().Trim().Equals("1"))
                {
                    artikelParameters["is_free_shipping"] = true;
                }
                else
                    artikelParameters["is_free_shipping"] = false;
            }
            else
                artikelParameters["is_free_shipping"] = false;

            // msrp is sent only when the UVP exceeds the final price read back as a decimal. For
            // example, a UVP of 25 against a price of 20 sends msrp 25. When the 999999.99
            // placeholder is in effect, a smaller UVP sends nothing.
            if (artikel.PreisUvp > TextUtils.CatchParseErrors(artikelParameters["unit_amount_with_tax"], Convert.ToDecimal, 0))
            {
                artikelParameters["msrp"] = artikel.PreisUvp;
            }

            // Builds comma-joined search tags from the name, manufacturer, EAN, ISBN and search
            // terms, in that order. When the name is empty the string begins with a comma, for
            // example ",Maker,123".
            string tags = string.Empty;
            if (artikel.Name.HasContent())
            {
                tags += artikel.Name;
            }
            if (artikel.Hersteller != null && artikel.Hersteller.Name.HasContent())
            {
                tags += "," + artikel.Hersteller.Name;
            }
            if (artikel.Ean.HasContent())
            {
                tags += "," + artikel.Ean;
            }
            if (artikel.Isbn.HasContent())
            {
                tags += "," + artikel.Isbn;
            }
            if (artikel.Suchbegriffe.HasContent())
            {
                tags += "," + artikel.Suchbegriffe;
            }

            artikelParameters["tags"] = tags;

            // Only an 18 rating is ever sent. Lower FSK values send no age_rating at all.
            if (artikel.Fsk >= 18)
            {
                artikelParameters["age_rating"] = 18;
            }

            // Converts kilograms to whole grams by truncation, so 0.25 becomes 250. Weights of
            // 0.001 or less are omitted.
            float weight = artikel.ArtikelGewicht;
            if (weight.ToString().HasContent() && artikel.ArtikelGewicht > 0.001)
            {
                artikelParameters["weight"] = (int)(artikel.ArtikelGewicht * 1000);
            }

            if (artikel.Ean.HasContent())
            {
                artikelParameters["ean"] = artikel.Ean;
            }

            if (artikel.Isbn.HasContent())
            {
                // The ISBN is sent with hyphens, underscores and spaces removed, so "3-16_1 48"
                // becomes "316148". The tags built above keep the original form.
                artikelParameters["isbn"] = artikel.Isbn.Replace("-", string.Empty).Replace("_", string.Empty).Replace(" ", string.Empty);
            }

            // Derives the base-price text from the final unit price as price × (1 / Volume),
            // rounded to two places away from zero. For example, 4.99 with Volume 0.5 gives "9.98
            // <currency> / <Unit>". A failed price conversion uses 1 as the price.
            if (artikel.Grundpreis != null)
            {
                double multiplikator = 1.0 / artikel.Grundpreis.Volume;

                var price = TextUtils.CatchParseErrors(artikelParameters["unit_amount_with_tax"], Convert.ToDouble, 1) * multiplikator;

                artikelParameters["amount_info_text"] = Math.Round(price, 2, MidpointRounding.AwayFromZero) + " " + artikelParameters["currency"] + " / " + artikel.Grundpreis.Unit;
            }

            artikelParameters["use_stock"] = artikel.StockPolicy;
            // Stock is rounded down to whole units, so 3.9 is sent as 3.
            artikelParameters["stock_quantity"] = (int)Math.Floor(artikel.Lagerbestand);
            artikelParameters["is_available"] = true;
            artikelParameters["available_text"] = artikel.Lieferzeit.GreaterZero();
            artikelParameters["is_marketplace"] = true;
            artikelParameters["is_active"] = true;
            artikelParameters["is_auto_update"] = false;

            // A third source for the not-orderable flag. It can only set the flag, never clear one
            // set earlier.
            if (artikel.Unverkaeuflich)
            {
                artikelParameters["is_not_orderable"] = true;
            }

            // Merges three sources into one name-to-value map. Attributes come first, then
            // characteristics, and on a title clash the first entry wins. Links come last and
            // overwrite any existing entry with the same name.
            var properties = new Dictionary<string, object>();
            foreach (ArtikelAttribut att in artikel.ArtikelAttribute)
            {
                try
                {
                    // Skips attributes whose lowercase title contains "tab" together with "name"
                    // or "inhalt", and keeps all others. A null title throws inside the try and is
                    // only logged as a warning.
                    if (!att.Titel.ToLower().Contains("tab") || (!att.Titel.ToLower().Contains("name") && !att.Titel.ToLower().Contains("inhalt")))
                        if (!properties.ContainsKey(att.Titel)) properties[att.Titel] = att.Wert;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }
            foreach (ArtikelAttribut att in artikel.ArtikelMerkmale)
            {
                try
                {
                    if (!properties.ContainsKey(att.Titel)) properties[att.Titel] = att.Wert;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }
            foreach (var attachment in artikel.ArtikelLinks)
            {
                if (attachment.Name.Contains("@"))
                {
                    properties[attachment.Name] = string.Empty;
                }
                else
                {
                    if (!attachment.Url.Contains("http://") && !attachment.Url.Contains("https://"))
                        attachment.Url = "http://" + attachment.Url;
                    bool? itsOnline = ULinkCache.IsOnline(unicorn, attachment.Url);
                    if (itsOnline == null)
                    {
                        itsOnline = HtmlUtils.checkURL(attachment.Url, true);
                        ULinkCache.AddUrl(unicorn, attachment.Url, itsOnline ?? false);
                    }
                    if (itsOnline ?? false)
                        properties[attachment.Name] = attachment.Url;
                }
            }

            artikelParameters["properties"] = properties;

            var related = new List<object>();
            foreach (Artikel cur in artikel.ArtikelQuerverkaufe)
            {
                related.Add(cur.WawiId);
            }
            artikelParameters["related_item_numbers"] = related;

            var images = new List<object>();

            // When sorting is enabled, the sorted list replaces the article's own image list, not
            // just the one used for this upload.
            if (appSettings.SortImages)
                artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);

            // Adds each image URL once, in list order, and only when HasImage accepts the image
            // and its URL is non-empty. Duplicate URLs are skipped.
            for (int i = 0; i < artikel.ArtikelBilder.Count; i++)
            {
                var imageSRC = artikel.ArtikelBilder[i];
                if (JtlConnector.HasImage(wawi, Shop, artikel, imageSRC) && imageSRC.Url.HasContent() && !images.Contains(imageSRC.Url))
                {
                    images.Add(imageSRC.Url);
                }
            }

            if (images.Count >= 0)
            {
                artikelParameters["images"] = images;
            }

            // For a parent article, each variant is saved first. The variation names then become
            // attribute_1 to attribute_n, wrapped in EncodeProtectedValue so PrepareString sends
            // them without any encoding.
            if (artikel.IsVako)
            {
                foreach (VakoArtikel vako in artikel.VakoArtikel)
                {
                    UVariant.Save(unicorn, Shop, vako);
                }

                for (int i = 1; i <= artikel.EigenschaftenNamen.Count; i++)
                {
                    artikelParameters["attribute_" + i] = new EncodeProtectedValue(artikel.EigenschaftenNamen[i - 1].Name);
                }
            }

            // For a child variant, each attribute_i slot set above holds a variation name. It is
            // replaced by this variant's value for the Eigenschaft with that name, and any slot
            // without a matching Eigenschaft is removed. Free-text properties become text inputs
            // with no surcharge.
            if (artikel is VakoArtikel)
            {
                VakoArtikel item = artikel as VakoArtikel;
                var inputs = new List<object>();
                var input = new HashSet<WertEigenschaft>();
                var freeFieldPflicht = new HashSet<string>();
                var freeField = new HashSet<string>();
                artikelParameters["parent_item_number"] = item.Parent.WawiId;
                foreach (FreitextEigenschaft eig in item.FreitextEigenschaften)
                {
                    if (eig.Name != null)
                    {
                        if (eig.Pflicht)
                            freeFieldPflicht.Add(eig.Name);
                        else
                            freeField.Add(eig.Name);
                    }
                }
                foreach (WertEigenschaft eig in item.Eigenschaften)
                {
                    if (eig.Name != null)
                        input.Add(eig);
                }
                // Only slots 1 to 10 are checked. Any attribute_11 or higher set above is sent
                // unchanged, still holding its name.
                for (int i = 1; i <= 10; i++)
                {
                    if (artikelParameters.ContainsKey("attribute_" + i))
                    {
                        bool found = false;
                        foreach (var eig in input)
                        {
                            if (artikelParameters["attribute_" + i] is EncodeProtectedValue)
                            {
                                var testValue = artikelParameters["attribute_" + i] as EncodeProtectedValue;

                                if (!testValue.Value.Equals(eig.Name))
                                    continue;

                                artikelParameters["attribute_" + i] = new EncodeProtectedValue(eig.Wert.Wert);
                                found = true;
                                break;
                            }
                            else
                            {
                                if (artikelParameters["attribute_" + i].Equals(eig.Name))
                                {
                                    artikelParameters["attribute_" + i] = new EncodeProtectedValue(eig.Wert.Wert);
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                            artikelParameters.Remove("attribute_" + i);
                    }
                }
                // Optional inputs are added first and required ones after. Names are de-duplicated
                // by the HashSets, and a name marked both optional and required appears once in
                // each group. Labels use ProtectedValue, so PrepareString strips control
                // characters but does not URL-encode them.
                foreach (string name in freeField)
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict["type"] = "text";
                    dict["additional_unit_amount_with_tax"] = 0.0;
                    dict["label"] = new ProtectedValue(name);
                    dict["is_required"] = false;
                    inputs.Add(dict);
                }
                foreach (string name in freeFieldPflicht)
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict["type"] = "text";
                    dict["additional_unit_amount_with_tax"] = 0.0;
                    dict["label"] = new ProtectedValue(name);
                    dict["is_required"] = true;
                    inputs.Add(dict);
                }

                // The inputs key is only sent when at least one free-text input exists.
                if (inputs.Count > 0)
                {
                    artikelParameters["inputs"] = inputs;
                }
            }

            return artikelParameters;
        }

        /// <summary>
        /// Deletes one article or variant with a single delete_item call. Success passes null
        /// instead of a shop id.
        /// </summary>
        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Dictionary<string, object> artikelParameters = new Dictionary<string, object>();
            if (artikel is VakoArtikel)
            {
                artikelParameters["item_number"] = artikel.Parent.WawiId + "-" + artikel.Parent.VakoArtikel.IndexOf((VakoArtikel)artikel);
            }
            else
            {
                artikelParameters["item_number"] = artikel.WawiId;
            }

            // Deletion uses the same identifier scheme as upload. A failed response with a
            // non-JSON body is reported with its raw message.
            RequestResult res = Request("delete_item", artikelParameters);

            if (res.Success)
            {
                onSuccess(null);
                return;
            }

            onError(ParseItemErrors(res.Message, "article"));
        }

        /// <summary>
        /// Turns a failed response body into exactly one ItemError. It uses the API's numeric code
        /// and text when the body parses as an Error, and otherwise the raw message. A non-JSON
        /// body such as "Connection Error" raises a JsonException, which is caught, and the
        /// raw-message branch is used.
        /// </summary>
        private List<ItemError> ParseItemErrors(string message, string type)
        {
            try
            {
                Error error = JsonConvert.DeserializeObject<Error>(message);
                if (error != null)
                    return new ItemError((int)error.error, error.error_text, null, type, false).ToList();
            }
            catch (JsonException)
            {
            }
            return new ItemError(message, false).ToList();
        }

        /// <summary>
        /// category_number is sent as the WawiId, so on success the WawiId becomes the shop id.
        /// SetKategorie and DeleteKategorie later address the category through that shop id.
        /// </summary>
        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Dictionary<string, object> productsParameters = BuildKategorieParameters(kategorie);

            RequestResult res = Request("add_category", productsParameters); // Senden des Requests zu Shopgate

            if (res.Success)
            {
                kategorie.ShopId = kategorie.WawiId.ToString();
                onSuccess(null);
                return;
            }

            onError(ParseItemErrors(res.Message, "category"));
        }

        public override void SetKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Dictionary<string, object> productsParameters = BuildKategorieParameters(kategorie);

            // Replaces the WawiId written by BuildKategorieParameters with the stored shop id, so
            // the update targets the category created by AddKategorie.
            productsParameters["category_number"] = kategorie.ShopId;

            RequestResult res = Request("update_category", productsParameters); // Senden des Requests zu Shopgate

            if (res.Success)
            {
                onSuccess(null);
                return;
            }

            onError(ParseItemErrors(res.Message, "category"));
        }

        /// <summary>
        /// Shared by add and update. The parent is referenced by its WawiId, an empty name becomes
        /// "Unbenannt", and the position is inverted into order_index as 1000000 - position,
        /// clamped at 0. Position 5 gives 999995, and position 1000000 or more gives 0, so lower
        /// positions get higher indexes.
        /// </summary>
        private Dictionary<string, object> BuildKategorieParameters(Kategorie kategorie)
        {
            var productsParameters = new Dictionary<string, object>();

            if (kategorie.OberKategorie != null)
                productsParameters["parent_category_number"] = kategorie.OberKategorie.WawiId;

            productsParameters["category_number"] = kategorie.WawiId;
            productsParameters["name"] = (kategorie.Name.HasContent() ? kategorie.Name : "Unbenannt");
            productsParameters["order_index"] = (1000000 - kategorie.KategoriePosition > 0 ? 1000000 - kategorie.KategoriePosition : 0);
            productsParameters["is_active"] = true;

            return productsParameters;
        }

        /// <summary>
        /// Requests the category list with with_child_categories set to false. A failed call
        /// reports nothing, so onKategorie is simply never invoked.
        /// </summary>
        public override void GetKategorie(Action<Kategorie> onKategorie, bool reverse)
        {
            Dictionary<string, object> productsParameters = new Dictionary<string, object>();
            productsParameters["with_child_categories"] = false;
            RequestResult res = Request("get_categories", productsParameters);

            if (res.Success)
            {
                ParseKategorie(res.Message, onKategorie);
            }
        }

        /// <summary>
        /// Rebuilds each category with only three things set: a parent stub carrying the parent's
        /// ShopId, the negated order_index as position, and the name. Only the sign is undone, not
        /// the 1000000 offset, so index 999995 becomes position -999995, not 5.
        /// </summary>
        private void ParseKategorie(string result, Action<Kategorie> onKategorie)
        {
            Get_categories list = JsonConvert.DeserializeObject<Get_categories>(result);
            foreach (Category cat in list.categories)
            {
                string parent_category_number = cat.parent_category_number;
                Kategorie kategorie = new Kategorie()
                {
                    OberKategorie = parent_category_number == null ? null : new Kategorie() { ShopId = parent_category_number },
                    KategoriePosition = -cat.order_index,
                    MultiName =
                    {
                        ValueWawi = cat.name ,
                    },
                };
                onKategorie(kategorie);
            }
        }

        public override void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Dictionary<string, object> kategorieParameters = new Dictionary<string, object>();

            kategorieParameters["category_number"] = kategorie.ShopId;
            // Both flags are sent as the string "0", which is the same value PrepareString
            // produces for false.
            kategorieParameters["delete_subcategories"] = "0";
            kategorieParameters["delete_items"] = "0";

            RequestResult res = Request("delete_category", kategorieParameters);

            if (res.Success)
            {
                onSuccess(null);
                return;
            }

            onError(ParseItemErrors(res.Message, "category"));
        }

        /// <summary>
        /// Every read of this property fetches all orders again, from today's midnight minus the
        /// configured number of days, 100 at a time. The loop stops when has_more_results is false
        /// or a page fails, and it keeps the orders already collected. The offset advances as the
        /// returned offset plus 100: 0, then 100, then 200.
        /// </summary>
        public override List<Bestellung> Bestellungen
        {
            get
            {
                var getOrdersParameters = new Dictionary<string, object>();

                int days = (int)re.BestellungZeitraum;

                if (usePlayground)
                    days = 365; // Import bis ins letzte Jahr klappt im SandBox nicht

                // The date is sent as a DateTime, which PrepareString formats with a fixed +01:00
                // offset.
                getOrdersParameters["date_from"] = DateTime.Today.AddDays(-days);
                getOrdersParameters["with_items"] = true; // wichtig: die Artikel werden auch geholt!
                getOrdersParameters["limit"] = orderLimit;
                getOrdersParameters["offset"] = 0;
                List<Bestellung> bestellungen = new List<Bestellung>();
                bool hasMoreResults = true;
                while (hasMoreResults)
                {
                    RequestResult res = Request("get_orders", getOrdersParameters);
                    if (res.Success)
                    {
                        // The paging fields and the orders are parsed from the same page body.
                        // AddBestellungen deserializes it a second time as Get_orders.
                        Get_orders_offset offset = JsonConvert.DeserializeObject<Get_orders_offset>(res.Message);
                        hasMoreResults = Convert.ToBoolean(offset.has_more_results);
                        getOrdersParameters["offset"] = offset.offset + orderLimit;
                        AddBestellungen(res.Message, bestellungen);
                    }
                    else
                        hasMoreResults = false;
                }
                return bestellungen;
            }
        }

        /// <summary>
        /// Maps every order on one get_orders page onto a Bestellung, with customer, delivery
        /// address, bank data, items and fee lines, and appends each one to the caller's list. An
        /// unknown payment_group makes MapZahlungsart throw, and the exception ends both this loop
        /// and the paging in Bestellungen.
        /// </summary>
        private void AddBestellungen(string jsonString, List<Bestellung> bestellungen)
        {
            Get_orders jsonResult = JsonConvert.DeserializeObject<Get_orders>(jsonString);
            // With this flag on and a payment group of "paypal" in any case, the delivery name,
            // street, zip, city and state come from payment_infos. Company and street_2 are
            // emptied, and a "PayPal: " merchant note with the payer email is added. The delivery
            // country is then the payment_infos country whenever the delivery_address country maps
            // to a Land.
            useZaLieferadresse = shopgateSettings.UsePaypalAdress;
            foreach (var order in jsonResult.orders)
            {
                // For the status, is_paid counts only for SHOPGATE payments, and any other group
                // except debit is treated as paid. MapStatus then ranks storno above shipped above
                // paid, so an unshipped PREPAY order becomes Bezahlt. Lieferdatum is set to the
                // import time. Delivery Anrede comes from Sex.GetSex on the first name, while
                // invoice gender uses the m/f code. Bank fields are filled only for debit.
                Bestellung bestellung = new Bestellung
                {
                    Shop = Shop.Convert(),
                    ShopId = order.order_number,

                    Gesamtkosten = (decimal)order.amount_complete,
                    Versandkosten = (decimal)order.amount_shipping,
                    VersandDienstleister = order.shipping_infos != null ?
                         (order.shipping_infos.display_name.HasContent() ? order.shipping_infos.display_name : order.shipping_infos.name) :
                        string.Empty,
                    Lieferdatum = new DateTime?(DateTime.Now),
                    Zahlungsart = MapZahlungsart(order.payment_group),
                    ZahlungsartIstLastschrift = order.payment_group.ToLower().Equals("debit"),
                    ZahlungsartIstKreditkarte = false, // nicht möglich, der Kundenname ist ja nur bei Lastschriften angegeben
                    Waehrung = WaehrungsUtil.MapFromIso(order.currency),
                    Händlerbemerkung = useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? "PayPal: " + order.payment_infos.payer_email : string.Empty,
                    BestellStatus = MapStatus(MapZahlungsart(order.payment_group) == Zahlungsart.Shopgate ? Convert.ToBoolean(order.is_paid) : !order.payment_group.ToLower().Equals("debit"), Convert.ToBoolean(order.is_shipping_completed), Convert.ToBoolean(order.is_storno)),
                    Rechnungsnummer = order.payment_transaction_number,
                    Bestelldatum = new DateTime?(DateTime.Parse(order.created_time)),

                    Kunde = new Kunde
                    {
                        Kundennummer = order.customer_number,
                        Benutzername = order.external_customer_id,
                        Geschlecht = MapGeschlecht(order.invoice_address.gender),
                        Anrede = MapGeschlecht(order.invoice_address.gender) == Geschlecht.Männlich ? "Herr" : MapGeschlecht(order.invoice_address.gender) == Geschlecht.Weiblich ? "Frau" : string.Empty,
                        Vorname = order.invoice_address.first_name,
                        Nachname = order.invoice_address.last_name,
                        Firma = order.invoice_address.company,
                        Geburtstag = order.invoice_address.birthday,
                        Mobil = order.mobile,
                        Adresse = new Adresse
                        {
                            Straße = order.invoice_address.street_1,
                            Anmerkung = order.invoice_address.street_2,
                            PLZ = order.invoice_address.zipcode,
                            Ort = order.invoice_address.city,
                            Land = MapLand(order.invoice_address.country),
                            Bundesland = order.invoice_address.state,
                        },

                        Email = order.mail,
                        Telefon = order.phone
                    },
                    Lieferanschrift = new Draderel.Common.Interface.Anschrift
                    {
                        Geschlecht = useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? Sex.GetSex(unicorn, order.payment_infos.first_name ?? string.Empty) : MapGeschlecht(order.delivery_address.gender),
                        Anrede = useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? (Sex.GetSex(unicorn, order.payment_infos.first_name ?? string.Empty) == Geschlecht.Männlich ? "Herr" : Sex.GetSex(unicorn, order.payment_infos.first_name ?? string.Empty) == Geschlecht.Weiblich ? "Frau" : string.Empty) : (Sex.GetSex(unicorn, order.delivery_address.first_name ?? string.Empty) == Geschlecht.Männlich ? "Herr" : Sex.GetSex(unicorn, order.delivery_address.first_name ?? string.Empty) == Geschlecht.Weiblich ? "Frau" : string.Empty),
                        Vorname = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? order.payment_infos.first_name : order.delivery_address.first_name),
                        Nachname = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? order.payment_infos.last_name : order.delivery_address.last_name),
                        Firma = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? string.Empty : order.delivery_address.company),
                        Adresse = new Adresse
                        {
                            Straße =  (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? order.payment_infos.address_street : order.delivery_address.street_1 ),
                            Anmerkung = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? string.Empty : order.delivery_address.street_2),
                            PLZ = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? order.payment_infos.address_zip : order.delivery_address.zipcode),
                            Ort = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? order.payment_infos.address_city : order.delivery_address.city),
                            Land = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? (MapLand(order.delivery_address.country) != null  ? MapLand(order.payment_infos.address_country) : MapLand(order.delivery_address.country)) : MapLand(order.delivery_address.country)),
                            Bundesland = (useZaLieferadresse && order.payment_group.ToLower().Equals("paypal") ? order.payment_infos.address_state : order.delivery_address.state),
                        }
                    },
                    ZahlungDaten = new ZahlungDaten
                    {
                        Bank = order.payment_group.ToLower().Equals("debit") ? order.payment_infos.bank_name : null,
                        KontoNummer = order.payment_group.ToLower().Equals("debit") ? order.payment_infos.bank_account_number : null,
                        Blz = order.payment_group.ToLower().Equals("debit") ? order.payment_infos.bank_code : null,
                        IBAN = order.payment_group.ToLower().Equals("debit") ? order.payment_infos.iban : null,
                        BIC = order.payment_group.ToLower().Equals("debit") ? order.payment_infos.bic : null,
                        Inhaber = order.payment_group.ToLower().Equals("debit") ? order.payment_infos.bank_account_holder : null,
                    },
                };

                // Payment state is copied only when this setting is on. Otherwise Bezahlt and Paid
                // keep their defaults, while BestellStatus above still reflects payment.
                if (re.ZahlungUebernehmen)
                {
                    bestellung.Bezahlt = Convert.ToBoolean(order.is_paid);
                    bestellung.Paid = Convert.ToBoolean(order.is_paid);
                }

                bestellung.Artikel.AddRange(GetArtikel(order.items));

                // Payment fees become extra internal line items at 19 percent, one for the shop's
                // fee and one for Shopgate's. For example, amount_shop_payment 2.50 on a
                // cash-on-delivery order adds "Zahlungskosten Nachnahme" at 2.50 with quantity 1.
                if (order.amount_shop_payment > 0)
                {
                    var paymentItem = new Artikel
                    {
                        ShopId = "Zahlungskosten",
                        ArtikelNummer = "Zahlungskosten",
                        Name = string.Format("Zahlungskosten {0}", bestellung.Zahlungsart),
                        Hinweis = "",
                        Menge = 1,
                        Preis = (decimal)order.amount_shop_payment,
                        GesamtPreis = (decimal)order.amount_shop_payment,
                        MwSt = Steuer.MwSt19,
                        ArtikelType = (int)ArtikelTypes.Intern,
                    };
                    bestellung.Artikel.Add(paymentItem);
                }
                if (order.amount_shopgate_payment > 0)
                {
                    var paymentItemShopgate = new Artikel
                    {
                        ShopId = "Zahlungskosten (Shopgate)",
                        ArtikelNummer = "Zahlungskosten (Shopgate)",
                        Name = string.Format("Zahlungskosten {0} für Shopgate", bestellung.Zahlungsart),
                        Hinweis = "",
                        Menge = 1,
                        Preis = (decimal)order.amount_shopgate_payment,
                        GesamtPreis = (decimal)order.amount_shopgate_payment,
                        MwSt = Steuer.MwSt19,
                        ArtikelType = (int)ArtikelTypes.Intern,
                    };
                    bestellung.Artikel.Add(paymentItemShopgate);
                }

                bestellungen.Add(bestellung);
            }
        }

        /// <summary>
        /// Converts order items to Artikel. The tax percent goes from its string form to a key and
        /// then to a Steuer. Coupons are flagged by name, known articles are resolved by shop id,
        /// and options and text inputs are turned into a variant when one can be matched.
        /// </summary>
        private List<Artikel> GetArtikel(Item[] items)
        {
            List<Artikel> res = new List<Artikel>();
            foreach (var item in items)
            {
                string steuer = "1";

                // Matching is done on the string form of tax_percent, so formatting matters. "19",
                // "19.0" and "19.00" give key 1, "10.7" and "10.70" give key 4, and an empty
                // string gives key 3. Any other form gives -1, which maps to Steuer.Undefined.
                switch (item.tax_percent.ToString())
                {
                    case "19.00":
                    case "19.0":
                    case "19":
                        steuer = "1";
                        break;
                    case "7.00":
                    case "7.0":
                    case "7":
                        steuer = "2";
                        break;
                    case "0.00":
                    case "0.0":
                    case "0":
                    case "":
                        steuer = "3";
                        break;
                    case "10.70":
                    case "10.7":
                        steuer = "4";
                        break;
                    case "10.00":
                    case "10.0":
                    case "10":
                        steuer = "10";
                        break;
                    case "12.00":
                    case "12.0":
                    case "12":
                        steuer = "11";
                        break;
                    case "20.00":
                    case "20.0":
                    case "20":
                        steuer = "12";
                        break;
                    default:
                        steuer = "-1";
                        break;
                }
                // GesamtPreis is the unit price times the quantity, so 2 × 9.99 gives 19.98. Name
                // and article number are HTML-decoded, while the shop id stays raw.
                Artikel parsed = new Artikel
                {
                    ShopId = item.item_number,
                    ArtikelNummer = HttpUtility.HtmlDecode(item.item_number_public),
                    Name = HttpUtility.HtmlDecode(item.name),
                    Hinweis = item.internal_order_info,
                    Menge = item.quantity,
                    Preis = (decimal)item.unit_amount_with_tax,
                    GesamtPreis = (decimal)item.unit_amount_with_tax * item.quantity,
                    MwSt = schluesselSteuerMapping[int.Parse(steuer)],
                    ArtikelType = (int)ArtikelTypes.Artikel
                };

                // A case-insensitive "coupon" or "gutschein" in the article number or the name
                // turns the line into a voucher line.
                if (parsed.ArtikelNummer.ToLower().Contains("coupon") || parsed.ArtikelNummer.ToLower().Contains("gutschein") || parsed.Name.ToLower().Contains("coupon") || parsed.Name.ToLower().Contains("gutschein"))
                    parsed.ArtikelType = (int)ArtikelTypes.Gutschein;

                UArtikel.UpdateFromShopId(unicorn, Shop, parsed);

                // Options carry numeric ids, and empty ids become 0. Non-numeric ids throw
                // FormatException, which ends the whole order import. Inputs contribute their
                // label and the user's text. The variant is attached only when UVariant can match
                // it by its properties.
                if (item.options.Length != 0 || item.inputs.Length != 0)
                {
                    var prop = new List<WertEigenschaft>();
                    foreach (Option option in item.options)
                    {
                        WertEigenschaft eig = new WertEigenschaft();
                        eig.WawiId = int.Parse(!option.option_number.HasContent() ? "0" : option.option_number);
                        eig.Name = option.name;
                        eig.Wert.WawiId = int.Parse(!option.value_number.HasContent() ? "0" : option.value_number);
                        eig.Wert.Wert = option.value;
                        eig.Wert.Aufpreis = (decimal)option.additional_amount_with_tax;
                        prop.Add(eig);
                    }
                    foreach (Input input in item.inputs)
                    {
                        WertEigenschaft eig = new WertEigenschaft();
                        eig.WawiId = int.Parse(!input.input_number.HasContent() ? "0" : input.input_number);
                        eig.Name = input.label;
                        eig.Wert.Wert = input.user_input;
                        eig.Wert.Aufpreis = (decimal)input.additional_amount_with_tax;
                        prop.Add(eig);
                    }
                    VakoArtikel vako = new VakoArtikel(parsed, prop, re.InheritAttributeToParent);
                    if (UVariant.UpdateFromEigenschaften(unicorn, Shop, vako))
                        parsed.VakoArtikel.Add(vako);
                    else if (item.options.Length != 0)
                    {
                        // As a fallback for items with options only, the option values are
                        // appended to the variant's Hinweis as ";value1;value2", and matching is
                        // tried once more on those values.
                        foreach (Option option in item.options)
                            vako.Hinweis += string.Format(";{0}", option.value);
                        if (vako.Hinweis.HasContent() && UVariant.UpdateFromEigenschaftsWerte(unicorn, Shop, vako))
                            parsed.VakoArtikel.Add(vako);
                    }
                }

                res.Add(parsed);
            }
            return res;
        }

        /// <summary>
        /// Exact, case-sensitive match on the upper-case group codes. Anything else, including a
        /// lower-case "paypal", throws ArgumentException.
        /// </summary>
        private Zahlungsart MapZahlungsart(string zahlungsart)
        {
            switch (zahlungsart)
            {
                case "SHOPGATE": return Zahlungsart.Shopgate;
                case "PREPAY": return Zahlungsart.Vorkasse;
                case "CC": return Zahlungsart.Kreditkarte;
                case "INVOICE": return Zahlungsart.Rechnung;
                case "DEBIT": return Zahlungsart.Lastschrift;
                case "COD": return Zahlungsart.Nachnahme;
                case "PAYPAL": return Zahlungsart.PayPal;
                default:
                    throw new ArgumentException("No mapping for Zahlungsart " + zahlungsart);
            }
        }

        /// <summary>
        /// Only one status is returned, chosen by priority: cancelled, then shipped, then paid,
        /// then open.
        /// </summary>
        private Status MapStatus(bool paid, bool shipped, bool storno)
        {
            if (storno) return Status.Storniert;
            if (shipped) return Status.Versandt;
            if (paid) return Status.Bezahlt;
            return Status.Offen;
        }

        /// <summary>
        /// Only lower-case "m" and "f" are recognised. Anything else, including null or upper case,
        /// becomes Neutral.
        /// </summary>
        private Geschlecht MapGeschlecht(string geschlecht)
        {
            switch (geschlecht)
            {
                case "m": return Geschlecht.Männlich;
                case "f": return Geschlecht.Weiblich;
                default: return Geschlecht.Neutral;
            }
        }

        /// <summary>
        /// Null stays null, so callers can test for a missing country. Any other value is looked up
        /// as an ISO code.
        /// </summary>
        private Land MapLand(string land)
        {
            if (land == null)
                return null;
            return Land.GetLandFromIso(land);
        }

        /// <summary>
        /// Sends one add_order_delivery_note for each shipment across all delivery notes, calling
        /// onSuccess or onError separately for each. When the info is complete, it then marks the
        /// whole order shipped and calls onSuccess(null). That call happens regardless of the
        /// completion request's outcome or of earlier failures.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            foreach (LieferscheinVersandInfo lieferscheinInfo in info.LieferscheinVersandInfos)
            {
                foreach (VersandInfo versandInfo in lieferscheinInfo.VersandInfos)
                {
                    var versandParameters = new Dictionary<string, object>();
                    versandParameters["order_number"] = info.Bestellung.ShopId;
                    // The service id is the upper-cased string form of the carrier mapping's
                    // result.
                    versandParameters["shipping_service_id"] = versandInfo.TryMapVersandDienstleister().ToString().ToUpper();
                    versandParameters["tracking_number"] = versandInfo.TrackingNummer;

                    var result = Request("add_order_delivery_note", versandParameters);

                    if (result.Success)
                        onSuccess(versandInfo);
                    else
                    {
                        onError(ParseItemErrors(result.Message, "order"));
                    }
                }
            }

            if (info.Complete)
            {
                SetVersendetComplete(info);
                onSuccess(null);
            }
        }

        /// <summary>
        /// The response is not inspected, so a failed completion is only visible in the log that
        /// Request writes.
        /// </summary>
        private void SetVersendetComplete(BestellVersandInfo info)
        {
            Dictionary<string, object> statusParameters = new Dictionary<string, object>();
            statusParameters["order_number"] = info.Bestellung.ShopId;

            Request("set_order_shipping_completed", statusParameters);
        }

        /// <summary>
        /// Derives cancellations by fetching the full order list again through Bestellungen. Only
        /// orders whose status is Storniert are kept, each with reason Other.
        /// </summary>
        public override List<Storno> GetStorno(int days)
        {
            List<Storno> stornos = new List<Storno>();
            foreach (Bestellung bestellung in Bestellungen)
            {
                if (bestellung.BestellStatus == Status.Storniert)
                {
                    stornos.Add(new Storno(bestellung, StornoReason.Other));
                }
            }
            return stornos;
        }

        /// <summary>
        /// Cancels the complete order. The note is sent only when one is present.
        /// </summary>
        public override void SetStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Dictionary<string, object> orderCancelParameters = new Dictionary<string, object>();

            orderCancelParameters["order_number"] = info.Bestellung.ShopId;
            orderCancelParameters["cancel_complete_order"] = true;
            if (info.Bemerkung != null)
                orderCancelParameters["cancellation_note"] = info.Bemerkung;

            var result = Request("cancel_order", orderCancelParameters);

            if (result.Success)
                onSuccess(null);
            else
            {
                onError(ParseItemErrors(result.Message, "order"));
            }
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, truncated to int. It is used both in the user
        /// header and inside the token.
        /// </summary>
        private int GetUnixTimestamp()
        {
            return Convert.ToInt32((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
        }

        /// <summary>
        /// Returns the UTF-8 SHA-1 digest as 40 lower-case hex characters, two per byte via "x2".
        /// </summary>
        private string CalculateSha1(string s)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(s);
            byte[] inputHash = SHA1.Create().ComputeHash(inputBytes);
            return GetHexString(inputHash);
        }

        private string GetHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                string hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hashes "SMA-&lt;customerNumber&gt;-&lt;timestamp&gt;-&lt;apiKey&gt;". The user header
        /// carries the same customer number and timestamp, so both headers must be built from one
        /// timestamp value, as the core Request overload does.
        /// </summary>
        private string GenerateToken(string timestamp)
        {
            return CalculateSha1(tokenPraefix + "-" + customerNumber + "-" + timestamp + "-" + apiKey);
        }

        /// <summary>
        /// Starts the body with the action and shop_number, neither of which is encoded, and
        /// appends every parameter flattened by PrepareValue. Top-level keys also pass through
        /// PrepareString, so ordinary string keys are URL-encoded.
        /// </summary>
        private RequestResult Request(string method, Dictionary<string, object> parameters)
        {
            StringBuilder query = new StringBuilder(string.Format("{0}={1}&{2}={3}", "action", method, "shop_number", shopNumber));

            var parts = new List<string>();

            foreach (string key in parameters.Keys)
            {
                PrepareValue(parts, PrepareString(key), parameters[key]);
            }
            foreach (string part in parts)
            {
                query.Append(string.Format("&{0}", part));
            }

            return Request(method, query.ToString());

        }

        /// <summary>
        /// Batch form: the whole list is flattened under "items", which gives keys such as
        /// items[0][name] or items[1][category_numbers][0]. The list's order is the item order the
        /// API receives.
        /// </summary>
        private RequestResult Request(string method, List<Dictionary<string, object>> parametersList)
        {
            StringBuilder query = new StringBuilder(string.Format("{0}={1}&{2}={3}", "action", method, "shop_number", shopNumber));

            var parts = new List<string>();

            PrepareValue(parts, "items", parametersList);

            foreach (string part in parts)
            {
                query.Append(string.Format("&{0}", part));
            }

            return Request(method, query.ToString());
        }

        /// <summary>
        /// Sends one signed form POST and turns the reply into a RequestResult. Any transport
        /// failure returns "Connection Error" with Success false. Otherwise the body is parsed as
        /// ErrorResponse, and a non-zero code logs the query and a code-specific warning. Codes 803
        /// and 804 resend the same query with a fresh timestamp, for up to six attempts in total.
        /// </summary>
        private RequestResult Request(string method, string query, int tryCount = 1)
        {
            string timestamp = GetUnixTimestamp().ToString();
            RequestResult res = null;

            // These static settings apply to the whole process, so every later web request uses
            // them, not just this connector's.
            ServicePointManager.Expect100Continue = ApiRequest.Expect100Continue;
            ServicePointManager.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
            ServicePointManager.DefaultConnectionLimit = ApiRequest.ParallelConnectionLimit;
            string responseText = string.Empty;

            Stream dataStream = null;
            WebResponse response = null;
            HttpWebRequest request = null;
            StreamReader reader = null;
            Stream responseStream = null;

            string errormsg = string.Empty;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(usePlayground ? apiHostPg : apiHost);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Proxy = ProxyUtils.DefaultProxy;
                request.Timeout = ApiRequest.Timeout;
                request.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;
                request.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
                request.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;
                request.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;
                request.ServicePoint.MaxIdleTime = ApiRequest.Timeout;
                // Both headers are computed from the single timestamp read at the top, so the
                // token and the user header always agree.
                request.Headers.Add(headerKeyUser, customerNumber + "-" + timestamp);
                request.Headers.Add(headerKeyToken, GenerateToken(timestamp));

                var bytes = Encoding.UTF8.GetBytes(query);

                // The content length must be the UTF-8 byte count, not the character count,
                // because umlauts take two bytes.
                request.ContentLength = bytes.Length;

                dataStream = request.GetRequestStream();
                dataStream.Write(bytes, 0, bytes.Length);
                dataStream.Close();

                responseText = string.Empty;

                //for non http errors
                try
                {
                    // GetResponse also throws a WebException for HTTP error statuses, so those
                    // replies end in the inner catch as well, and their bodies are never read.
                    response = request.GetResponse();
                    dataStream = response.GetResponseStream();
                    reader = new StreamReader(dataStream);
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                    response = null;
                }
                catch
                {
                    // responseText stays empty here. The code below still parses it and logs, but
                    // res already decides the result.
                    res = new RequestResult("Connection Error", false);
                }
            }
            catch (Exception ex)
            {
                System.Net.WebException webException = null;
                ExceptionUtils.DoCatched(() => webException = ex as WebException, false, Log.LogLevel.Warning);
                if (webException != null)
                    Log.ReleaseVerbose(webException.Status.ToString());
                Log.ReleaseVerbose(errormsg);
                Log.ReleaseVerbose(ex.Message);
                res = new RequestResult("Connection Error", false);
            }
            finally
            {
                // Each cleanup step runs on its own, so a failure closing one stream does not stop
                // the others from being closed.
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Close(), false, Log.LogLevel.Warning);
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Dispose(), false, Log.LogLevel.Warning);
                if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Close(), false, Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Dispose(), false, Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, Log.LogLevel.Warning);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Close(), false, Log.LogLevel.Warning);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Dispose(), false, Log.LogLevel.Warning);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, Log.LogLevel.Warning);
                if (request != null) ExceptionUtils.DoCatched(() => request = null, false, Log.LogLevel.Warning);
                if (response != null) ExceptionUtils.DoCatched(() => response.Close(), false, Log.LogLevel.Warning);
                if (response != null) ExceptionUtils.DoCatched(() => response = null, false, Log.LogLevel.Warning);
            }

            Log.Verbose(responseText + "\n\n");
            // Starts from code 999. The ?? below keeps this default whenever deserialization
            // yields null, so such a body is logged as Unknown Error.
            ErrorResponse errorResponse = new ErrorResponse { error = Convert.ToInt32(Success.UnknownError) };
            try
            {
                errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(responseText) ?? errorResponse;
            }
            catch (Exception ex)
            {
                Log.Warning("Error on deserializiing shopgate response", Shop);
                Log.Warning(ex, Shop);
            }
            // The full query, including all parameter values, is logged for every non-zero code.
            if (errorResponse.error != Convert.ToInt32(Success.Success))
                Log.Warning(query, Shop);
            // Codes without a case here get no message beyond the logged query. Only 803 and 804
            // change the control flow.
            switch ((Success)errorResponse.error)
            {
                case Success.Success:
                    break;
                case Success.UnknownAction:
                    Log.Warning("Method is unknown: " + method + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.ShopNumberNotSet:
                    Log.Warning("ShopNumber was not set" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.MerchantNotFound:
                    Log.Warning("Merchant was not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.ShopNotFound:
                    Log.Warning("Shop was not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.MissingParameter:
                    Log.Warning("Parameter is missing" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.ParameterWrongType:
                    Log.Warning("Parameter has wrong type" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.AuthNotSet:
                    Log.Warning("Authorization was not set" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.AuthUserInvalid:
                    Log.Warning("Authorization User was not set or has an invalid format" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.AuthPassInvalid:
                    Log.Warning("Authorization Password was not set or invalid" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.UnknownError:
                    Log.Warning("Unknown Error:" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.CategoryNotFound:
                    Log.Warning("Category not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ChildCannotMap:
                    Log.Warning("Child items cannot be mapped to categories" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ShipIdNotExists:
                    Log.Warning("shipping_service_id does not exists" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ShipStatusAlreadyCompleted:
                    Log.Warning("Order shipping status already completed" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.InternalErrorSaving:
                    Log.Warning("Internal error occurred while saving" + "\r\n" + errorResponse.error_text, Shop);
                    // Retries while tryCount is 1 to 5. tryCount reaches 6 on the sixth attempt,
                    // after which the error result is returned.
                    if (tryCount <= 5)
                        return Request(method, query, ++tryCount);
                    break;

                case Success.OrderNotFound:
                    Log.Warning("Order not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.OrderNotHold:
                    Log.Warning("Order on hold" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.OrderAlreadyCompleted:
                    Log.Warning("Order already completed" + "\r\n" + errorResponse.error_text, Shop);
                    break;
                case Success.OrderAlreadyCancelled:
                    Log.Warning("Order already canceled" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.CancelInvalidItems:
                    Log.Warning("Cancellation invalid items" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.CancelInvalidItemQty:
                    Log.Warning("Cancellation invalid item quantity" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ShippingCostAlreadyCancelled:
                    Log.Warning("Cancellation shipping costs already canceled" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.CancelInvalidArguments:
                    Log.Warning("Cancellation invalid arguments" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.CategoryAlreadyExist:
                    Log.Warning("Category name already exists" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ParentCategoryNotFound:
                    Log.Warning("Parent category not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.CategoryNumberAlreadyExists2:
                case Success.CategoryNumberAlreadyExists:
                    Log.Warning("Category number already exists" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.InternalErrorDeleting:
                    Log.Warning("Internal error occurred while deleting" + "\r\n" + errorResponse.error_text, Shop);
                    if (tryCount <= 5)
                        return Request(method, query, ++tryCount);
                    break;

                case Success.ItemNotFound:
                    Log.Warning("Item not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ErrorDeleteItemCatMapping:
                    Log.Warning("Error on delete item to category mapping" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ErrorImageDownload:
                    Log.Warning("Error on image download" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ParentNotFound:
                    Log.Warning("Parent item not found" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ItemAlreadyExist:
                    Log.Warning("Item already exist" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ErrorDeleteItem:
                    Log.Warning("Error deleting item" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.ErrorBatchElement:
                    Log.Warning("Error for one or more elements in batch" + "\r\n" + errorResponse.error_text, Shop);
                    break;

                case Success.TooManyElements:
                    Log.Warning("There are too many elements, only x allowed" + "\r\n" + errorResponse.error_text, Shop);
                    break;
            }

            // res is set only by a transport failure, so it takes precedence over the parsed code.
            // Otherwise Success is true only for code 0, and Message carries the raw body that
            // callers parse again.
            return res ?? new RequestResult(responseText, errorResponse.error == Convert.ToInt32(Success.Success));
        }

        /// <summary>
        /// Flattens nested values into form pairs with bracketed keys. {"properties": {"Farbe":
        /// "rot"}} becomes properties[Farbe]=rot, and lists use their index. Only
        /// Dictionary&lt;string, object&gt;, List&lt;object&gt; and List&lt;Dictionary&lt;string,
        /// object&gt;&gt; are expanded. Other collections fall through to ToString, and a null
        /// value produces "key=".
        /// </summary>
        private void PrepareValue(List<string> parts, string key, object value)
        {
            var dictValue = value as Dictionary<string, object>;
            var listValue = value as List<object>;
            var listDict = value as List<Dictionary<string, object>>;

            if (dictValue != null)
            {
                foreach (string newKey in dictValue.Keys)
                {
                    PrepareValue(parts, string.Format("{0}[{1}]", key, PrepareString(newKey)), dictValue[newKey]);
                }
                return;
            }
            if (listValue != null)
            {
                for (int i = 0; i < listValue.Count; i++)
                {
                    PrepareValue(parts, string.Format("{0}[{1}]", key, i), listValue[i]);
                }
                return;
            }
            if (listDict != null)
            {
                for (int i = 0; i < listDict.Count; i++)
                {
                    PrepareValue(parts, string.Format("{0}[{1}]", key, i), listDict[i]);
                }
                return;
            }
            parts.Add(string.Format("{0}={1}", key, PrepareString(value)));
        }

        /// <summary>
        /// Selects one of three encodings. EncodeProtectedValue is sent raw, ProtectedValue only
        /// has control characters stripped, and everything else gets the full treatment, including
        /// URL-encoding for strings.
        /// </summary>
        private string PrepareString(object value)
        {
            var protectedString = value as ProtectedValue;
            var altProtectedString = value as EncodeProtectedValue;

            if (altProtectedString != null)
                return PrepareString(altProtectedString.Value, escape: false, encode: false);
            if (protectedString != null)
                return PrepareString(protectedString.Value, escape: false);
            return PrepareString(value, true);
        }

        private string PrepareString(object value, bool escape, bool encode = true)
        {
            if (value == null)
            {
                return null;
            }
            var stringValue = value as string;
            if (stringValue != null)
            {
                if (!encode)
                    return value.ToString();
                if (escape)
                {
                    // Order matters: special characters are converted first, then control
                    // characters are stripped, then the text is URL-encoded as UTF-8, and
                    // FixEncode runs last.
                    if (!value.ToString().StartsWith("http://"))
                        return HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(HtmlUtils.convertSonderzeichen(stringValue)), Encoding.UTF8));
                    else
                        return value.ToString();
                }
                if (!value.ToString().StartsWith("http://"))
                    return HtmlUtils.FixEncode(HtmlUtils.StripControlCharacters(stringValue));
                else
                    return value.ToString();
            }
            if (value is bool)
            {
                return (bool)(value) ? "1" : "0";
            }
            if (value is DateTime)
            {
                // Dates are always sent with a fixed +01:00 offset whatever the machine's zone,
                // and are encoded with the system default encoding instead of UTF-8.
                return HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(string.Format("{0:yyyy-MM-ddTHH:mm:ss+01:00}", value)), Encoding.Default));
            }
            if (value is float)
            {
                return string.Format("{0:0.00}", value).Replace(',', '.');
            }
            if (value is double)
            {
                return string.Format("{0:0.00}", value).Replace(',', '.');
            }
            if (value is decimal)
            {
                return string.Format("{0:0.00}", value).Replace(',', '.');
            }
            if (value.GetType().IsEnum)
            {
                return Convert.ToInt64(value, Thread.CurrentThread.CurrentCulture).ToString();
            }
            return value.ToString();
        }

        /// <summary>
        /// This and the next two overrides return empty lists, so no base, article or category
        /// fields are listed for this connector.
        /// </summary>
        public override List<ArtikelBaseFields> AssertBase()
        {
            return new List<ArtikelBaseFields>();
        }

        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>();
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>();
        }

        /// <summary>
        /// Returns false for missing settings or missing access data. Otherwise it delegates to the
        /// object overload, which also stores the three values as this instance's credentials.
        /// </summary>
        public override bool ValidateCredentials(ShopSettings shopSettings)
        {
            if (shopSettings == null)
                return false;
            ShopgateAccess access = shopSettings.Access.To<ShopgateAccess>();
            if (access == null)
                return false;
            if (!ValidateCredentials(access.ApiKey, access.CustomerNumber, access.ShopNumber, null))
                return false;
            return true;
        }

        /// <summary>
        /// Any empty value among API key, customer number and shop number returns false before
        /// anything is changed. Otherwise the three values become the live credentials, and a
        /// one-order get_orders call for the past day is made. False results only when that call
        /// fails with a message containing "not found" or "invalid", so "Connection Error" still
        /// returns true.
        /// </summary>
        public override bool ValidateCredentials(object param1, object param2 = null, object param3 = null, object param4 = null)
        {
            bool status = true;

            dynamic isApiKeyEmpty = !(TextUtils.HasContent((dynamic)param1));
            dynamic isCustomerNumberEmpty = isApiKeyEmpty || !(TextUtils.HasContent((dynamic)param2));
            dynamic isShopNumberEmpty = isCustomerNumberEmpty || !(TextUtils.HasContent((dynamic)param3));

            if (isShopNumberEmpty)
                return false;

            apiKey = param1.ToString();
            customerNumber = param2.ToString();
            shopNumber = param3.ToString();
            // Es wird überprüft ob die eingegebenen Zugangsdaten zu korrekten Ergebnissen führt.
            RequestResult res = Request("get_orders", new Dictionary<string, object>() { { "date_from", DateTime.Now.AddDays(-1) }, { "with_items", false }, { "limit", 1 }, { "offset", 0 } });

            if (!res.Success && TextUtils.HasContent(res.Message))
            {
                if (res.Message.ToLower().Contains("not found"))
                    status = false;
                if (res.Message.ToLower().Contains("invalid"))
                    status = false;
            }
            return status;
        }

        /// <summary>
        /// Picks a code table by the calling operation's name. Operations not listed return null
        /// rather than an error.
        /// </summary>
        public override ItemError MapError(string method, string message, int code, object param1, object param2)
        {
            switch (method)
            {
                case "AddArtikel":
                case "SetArtikel":
                case "DeleteArtikel":
                    return MapArtikelError(code);
                case "AddKategorie":
                case "SetKategorie":
                case "DeleteKategorie":
                    return MapCategoryError(code);
                case "SetVersendet":
                case "SetStorno":
                    return MapOrderError(code);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the codes with their own return get a specific error. Every listed fall-through
        /// code and every unknown code maps to Sonstiges.Unknown.
        /// </summary>
        private ItemError MapArtikelError(int code)
        {
            switch (code)
            {
                case (int)Success.CurrencyNotFound:
                    return ItemError.Artikel.Preise.CurrencyNotFound;
                case (int)Success.CategoryNotFound:
                    return ItemError.Kategorien.CategoryNotFound;
                case (int)Success.ItemNotFound:
                    return ItemError.Artikel.Allgemeines.ArticleNotFound;
                case (int)Success.ParameterWrongType:
                case (int)Success.MissingParameter:
                    return ItemError.Artikel.Allgemeines.ParameterNotValid;
                case (int)Success.ErrorImageDownload:
                    return ItemError.Artikel.Bilder.PictureCouldntBeLoadedFromUrl;
                case (int)Success.ParentNotFound:
                    return ItemError.Artikel.Varianten.ParentNotFound;
                case (int)Success.ItemAlreadyExist:
                case (int)Success.UnknownAction:
                case (int)Success.MerchantNotFound:
                case (int)Success.ShopNotFound:
                case (int)Success.AuthNotSet:
                case (int)Success.AuthUserInvalid:
                case (int)Success.AuthPassInvalid:
                case (int)Success.InternalErrorSaving:
                case (int)Success.InternalErrorDeleting:
                case (int)Success.UnknownError:
                default:
                    return ItemError.Sonstiges.Unknown;
            }
        }

        /// <summary>
        /// Only order-not-found, already-shipped and already-cancelled get specific errors. All
        /// other codes, including invalid shipping service ids, map to Unknown.
        /// </summary>
        private ItemError MapOrderError(int code)
        {
            switch (code)
            {
                case (int)Success.OrderNotFound:
                    return ItemError.Bestellungen.OrderNotFound;
                case (int)Success.ShipStatusAlreadyCompleted:
                    return ItemError.Bestellungen.OrderAlreadySent;
                case (int)Success.OrderAlreadyCancelled:
                    return ItemError.Bestellungen.OrderAlreadyCancelled;
                case (int)Success.UnknownAction:
                case (int)Success.ShopNumberNotSet:
                case (int)Success.MerchantNotFound:
                case (int)Success.ShopNotFound:
                case (int)Success.MissingParameter:
                case (int)Success.ShipIdNotExists:
                case (int)Success.ParameterWrongType:
                case (int)Success.OrderNotHold:
                case (int)Success.OrderAlreadyCompleted:
                case (int)Success.CancelInvalidItems:
                case (int)Success.CancelInvalidItemQty:
                case (int)Success.ShippingCostAlreadyCancelled:
                case (int)Success.CancelInvalidArguments:
                case (int)Success.AuthNotSet:
                case (int)Success.AuthPassInvalid:
                case (int)Success.AuthUserInvalid:
                case (int)Success.InternalErrorSaving:
                case (int)Success.UnknownError:
                default:
                    return ItemError.Sonstiges.Unknown;
            }
        }

        /// <summary>
        /// 216 maps to the same error as 142. 151 has no case and falls to Unknown, like every
        /// other unlisted code.
        /// </summary>
        private ItemError MapCategoryError(int code)
        {
            switch (code)
            {
                case (int)Success.CategoryAlreadyExist:
                    return ItemError.Kategorien.CategoryAlreadyExists;
                case (int)Success.CategoryNotFound:
                    return ItemError.Kategorien.CategoryNotFound;
                case (int)Success.ItemNotFound:
                    return ItemError.Artikel.Allgemeines.ArticleNotFound;
                case (int)Success.ParentCategoryNotFound:
                    return ItemError.Kategorien.ParentCategoryNotFound;
                case (int)Success.CategoryNumberAlreadyExists:
                    return ItemError.Kategorien.CategoryAlreadyExists;
                case (int)Success.UnknownAction:
                case (int)Success.ShopNumberNotSet:
                case (int)Success.MerchantNotFound:
                case (int)Success.ShopNotFound:
                case (int)Success.MissingParameter:
                case (int)Success.ParameterWrongType:
                case (int)Success.ErrorDeleteItemCatMapping:
                case (int)Success.ChildCannotMap:
                case (int)Success.AuthNotSet:
                case (int)Success.AuthPassInvalid:
                case (int)Success.AuthUserInvalid:
                case (int)Success.InternalErrorSaving:
                case (int)Success.UnknownError:
                default:
                    return ItemError.Sonstiges.Unknown;
            }
        }
    }
}
