using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Marketplace.Rakuten
{
    public partial class RakutenConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Delivery times the marketplace accepts, in days; see GetLieferZeit.
        /// </summary>
        private static readonly int[] lieferzeiten = { 0, 3, 5, 7, 10, 15, 20, 30, 40, 50, 60 };

        private void RequestJson(string method, Dictionary<string, object> parameters, Action<RakutenResult> onSuccess, Action<RakutenErrorResult, string, Dictionary<string, object>> onError)
        {
            RequestJson<RakutenResult>(method, parameters, onSuccess, onError);
        }

        /// <summary>
        /// Posts the parameters with the API key to the connector's proxyUrl, naming the method
        /// ("products/addProduct") in its query, and calls back before it returns:
        /// onSuccess with the result when the marketplace reports success, otherwise onError with
        /// its errors, their messages joined, and the parameters that were sent. A failed
        /// connection reaches onError with an empty error list and the exception's message.
        /// </summary>
        private void RequestJson<T>(string method, Dictionary<string, object> parameters, Action<T> onSuccess, Action<RakutenErrorResult, string, Dictionary<string, object>> onError) where T : RakutenResult
        {
            var body = new StringBuilder("key=").Append(Uri.EscapeDataString(apiKey ?? string.Empty)).Append("&format=json");
            foreach (var parameter in parameters)
                body.Append('&').Append(Uri.EscapeDataString(parameter.Key)).Append('=').Append(Uri.EscapeDataString(FormatParameter(parameter.Value)));

            T result;
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    var answer = client.UploadString(proxyUrl + "?method=" + Uri.EscapeDataString(method), body.ToString());
                    result = JObject.Parse(answer)["result"]?.ToObject<T>();
                }
            }
            catch (Exception e)
            {
                Log.Warning("Rakuten {0} failed: {1}", Shop, method, e.Message);
                onError(new RakutenErrorResult(), e.Message, parameters);
                return;
            }

            if (result != null && result.Success == 1)
            {
                onSuccess(result);
                return;
            }

            var errors = result?.Errors ?? new RakutenErrorResult();
            onError(errors, errors.Message, parameters);
        }

        private static string FormatParameter(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The marketplace takes delivery times in steps; a number of days maps to the largest
        /// step not above it, for example 4 days to 3 and 100 days to 60.
        /// </summary>
        private int GetLieferZeit(int tage)
        {
            return lieferzeiten.LastOrDefault(step => step <= tage);
        }

        private void CatchSuccess(DatabaseConnector unicorn, UShop shop, Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, RakutenResult success)
        {
            onSuccess(vakoArtikel.ShopId);
        }

        /// <summary>
        /// A variant the marketplace no longer knows loses its mapping, so it is added again on
        /// the next run; every error is reported to the caller.
        /// </summary>
        private void CatchError(DatabaseConnector unicorn, UShop shop, Artikel artikel, VakoArtikel vakoArtikel, Action<List<ItemError>> onError, RakutenErrorResult error, string message, Dictionary<string, object> parameters)
        {
            var errors = error.ToItemErrors(this);
            if (errors.Any(e => e.Code == ItemError.Artikel.Varianten.VariantNotFound.Code))
                UMapping.DeleteMapping(unicorn, shop, vakoArtikel);
            onError(errors);
        }
    }

    /// <summary>
    /// The "result" object of an answer. Only the members the connector reads are declared.
    /// </summary>
    public class RakutenResult
    {
        [JsonProperty("success")] public int Success { get; set; }
        [JsonProperty("errors")] public RakutenErrorResult Errors { get; set; }
        [JsonProperty("product_id")] public string ProductId { get; set; }
        [JsonProperty("variant_id")] public string VariantId { get; set; }
        [JsonProperty("image_id")] public string ImageId { get; set; }
        [JsonProperty("link_id")] public string LinkId { get; set; }
        [JsonProperty("attribute_id")] public string AttributeId { get; set; }
        [JsonProperty("shop_category_id")] public string ShopCategoryId { get; set; }
        [JsonProperty("products")] public RakutenProducts Products { get; set; }
        [JsonProperty("attributes")] public RakutenAttributes Attributes { get; set; }
        [JsonProperty("categories")] public RakutenCategories Categories { get; set; }
        [JsonProperty("orders")] public RakutenOrders Orders { get; set; }
        [JsonProperty("key")] public RakutenKey Key { get; set; }
    }

    public class RakutenErrorResult
    {
        [JsonProperty("error"), JsonConverter(typeof(RakutenListConverter<RakutenError>))]
        public List<RakutenError> Errors { get; set; } = new List<RakutenError>();

        [JsonIgnore]
        public string Message => string.Join(" ", Errors.Select(e => e.Message));

        /// <summary>
        /// Each error as the connector maps its code and message; an unmapped one keeps both.
        /// </summary>
        public List<ItemError> ToItemErrors(RakutenConnector connector)
        {
            return Errors.Select(e => connector.MapError(string.Empty, e.Message, e.Code) ?? new ItemError(e.Code, e.Message)).ToList();
        }
    }

    public class RakutenError
    {
        [JsonProperty("code")] public int Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    public class RakutenPaging
    {
        [JsonProperty("total")] public int Total { get; set; }
        [JsonProperty("page")] public int Page { get; set; }
        [JsonProperty("pages")] public int Pages { get; set; }
    }

    public class RakutenProducts
    {
        [JsonProperty("paging"), JsonConverter(typeof(RakutenListConverter<RakutenPaging>))] public List<RakutenPaging> Paging { get; set; }
        [JsonProperty("product"), JsonConverter(typeof(RakutenListConverter<RakutenProduct>))] public List<RakutenProduct> Products { get; set; }
    }

    public class RakutenCategories
    {
        [JsonProperty("paging"), JsonConverter(typeof(RakutenListConverter<RakutenPaging>))] public List<RakutenPaging> Paging { get; set; }
        [JsonProperty("category"), JsonConverter(typeof(RakutenListConverter<RakutenCategory>))] public List<RakutenCategory> Categories { get; set; }
    }

    public class RakutenOrders
    {
        [JsonProperty("paging"), JsonConverter(typeof(RakutenListConverter<RakutenPaging>))] public List<RakutenPaging> Paging { get; set; }
        [JsonProperty("order"), JsonConverter(typeof(RakutenListConverter<RakutenOrder>))] public List<RakutenOrder> Orders { get; set; }
    }

    public class RakutenAttributes
    {
        [JsonProperty("attribute"), JsonConverter(typeof(RakutenListConverter<RakutenAttribute>))] public List<RakutenAttribute> Attributes { get; set; }
    }

    public class RakutenKey
    {
        [JsonProperty("active")] public int Active { get; set; }
        [JsonProperty("permission")] public RakutenPermission Permission { get; set; }
    }

    public class RakutenPermission
    {
        [JsonProperty("orders")] public string Orders { get; set; }
        [JsonProperty("products")] public string Products { get; set; }
        [JsonProperty("categories")] public string Categories { get; set; }
    }

    public class RakutenProduct
    {
        [JsonProperty("product_id")] public string ProductId { get; set; }
        [JsonProperty("product_art_no")] public string ArtNo { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("price")] public decimal Price { get; set; }
        [JsonProperty("images")] public RakutenImages Images { get; set; }
        [JsonProperty("variants")] public RakutenVariants Variants { get; set; }

        /// <summary>
        /// The product as an article holding its ids, name, description, price and images.
        /// </summary>
        public Artikel ToArtikel()
        {
            var artikel = new Artikel
            {
                ShopId = ProductId,
                ArtikelNummer = ArtNo,
                Name = Name,
                Preis = Price
            };
            artikel.Beschreibung = Description;
            if (Images != null && Images.Images != null)
                artikel.ArtikelBilder = Images.Images.Select(image => new ArtikelBild { ShopId = image.ImageId, Url = image.Src }).ToList();
            return artikel;
        }
    }

    public class RakutenImages
    {
        [JsonProperty("image"), JsonConverter(typeof(RakutenListConverter<RakutenImage>))] public List<RakutenImage> Images { get; set; }
    }

    public class RakutenImage
    {
        [JsonProperty("image_id")] public string ImageId { get; set; }
        [JsonProperty("src")] public string Src { get; set; }
    }

    public class RakutenVariants
    {
        [JsonProperty("label")] public string Label { get; set; }
        [JsonProperty("variant"), JsonConverter(typeof(RakutenListConverter<RakutenVariant>))] public List<RakutenVariant> Variant { get; set; } = new List<RakutenVariant>();
    }

    public class RakutenVariant
    {
        [JsonProperty("variant_id")] public string VariantId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }

    public class RakutenAttribute
    {
        [JsonProperty("attribute_id")] public string AttributeId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("value")] public string Value { get; set; }

        public ArtikelAttribut ToArtikelAttribut()
        {
            return new ArtikelAttribut { ShopId = AttributeId, Titel = Title, Wert = Value };
        }
    }

    public class RakutenCategory
    {
        [JsonProperty("shop_category_id")] public string ShopCategoryId { get; set; }
        [JsonProperty("parent_shop_category_id")] public string ParentShopCategoryId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("position")] public int Position { get; set; }

        /// <summary>
        /// A category holding the shop id, the parent's shop id (a bare Kategorie), name,
        /// description and position.
        /// </summary>
        public Kategorie ToKategorie()
        {
            var kategorie = new Kategorie();
            kategorie.ShopId = ShopCategoryId;
            kategorie.OberKategorie = ParentShopCategoryId.HasContent() && ParentShopCategoryId != "0" ? new Kategorie { ShopId = ParentShopCategoryId } : null;
            kategorie.MultiName.ValueWawi = Name;
            kategorie.MultiBeschreibung.ValueWawi = Description;
            kategorie.KategoriePosition = Position;
            return kategorie;
        }
    }

    public class RakutenOrder
    {
        [JsonProperty("order_no")] public string OrderNo { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("created")] public string Created { get; set; }
        [JsonProperty("total")] public decimal Total { get; set; }
        [JsonProperty("shipping")] public decimal Shipping { get; set; }
        [JsonProperty("comment_client")] public string CommentClient { get; set; }
        [JsonProperty("client")] public RakutenAddress Client { get; set; }
        [JsonProperty("delivery_address")] public RakutenAddress DeliveryAddress { get; set; }
        [JsonProperty("items")] public RakutenItems Items { get; set; }

        /// <summary>
        /// The order as a Bestellung, or null without an order number. Orders in state
        /// "editable" are paid and ready to ship, "pending" ones are not paid yet; the payment is
        /// collected by the marketplace. A missing delivery address is the customer's address.
        /// </summary>
        public Bestellung ToBestellung(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            if (!OrderNo.HasContent())
                return null;

            var bestellung = new Bestellung
            {
                ShopId = OrderNo,
                Shop = shop.Convert(),
                BestellStatus = MapStatus(Status),
                Bestelldatum = TextUtils.CatchParseErrors(Created, s => DateTime.Parse(s, CultureInfo.InvariantCulture), DateTime.Now),
                Gesamtkosten = Total,
                Versandkosten = Shipping,
                Waehrung = Waehrung.EURO,
                Zahlungsart = Zahlungsart.Rakuten,
                Kundenbemerkung = CommentClient ?? string.Empty,
                Kunde = Client != null ? Client.ToAnschrift(new Kunde()) : new Kunde(),
                Artikel = new List<Artikel>()
            };
            bestellung.Kunde.MarktplatzKundennummer = Client?.ClientId;
            bestellung.Lieferanschrift = (DeliveryAddress ?? Client)?.ToAnschrift(new Anschrift()) ?? new Anschrift();
            bestellung.Bezahlt = "editable".Equals(Status) || shopSettings.ZahlungUebernehmen;

            foreach (var item in Items?.Items ?? new List<RakutenItem>())
            {
                var artikel = new Artikel
                {
                    ShopId = item.VariantId.HasContent() && item.VariantId != "0" ? item.VariantId : item.ProductId,
                    ArtikelNummer = item.ArtNo,
                    Name = item.Name,
                    Preis = item.Price,
                    Menge = item.Qty,
                    GesamtPreis = item.PriceSum != 0 ? item.PriceSum : item.Price * item.Qty
                };
                try
                {
                    UArtikel.UpdateFromShopId(unicorn, shop, artikel);
                }
                catch (Exception e)
                {
                    // The line stays in the order without its link to the inventory article.
                    Log.Warning(e, shop);
                }
                bestellung.Artikel.Add(artikel);
            }
            return bestellung;
        }

        private static Common.Enums.Status MapStatus(string status)
        {
            switch (status)
            {
                case "pending": return Common.Enums.Status.Offen;
                case "shipped": return Common.Enums.Status.Versandt;
                case "cancelled": return Common.Enums.Status.Storniert;
                default: return Common.Enums.Status.InBearbeitung;
            }
        }
    }

    public class RakutenAddress
    {
        [JsonProperty("client_id")] public string ClientId { get; set; }
        [JsonProperty("gender")] public string Gender { get; set; }
        [JsonProperty("first_name")] public string FirstName { get; set; }
        [JsonProperty("last_name")] public string LastName { get; set; }
        [JsonProperty("company")] public string Company { get; set; }
        [JsonProperty("street")] public string Street { get; set; }
        [JsonProperty("street_no")] public string StreetNo { get; set; }
        [JsonProperty("address_add")] public string AddressAdd { get; set; }
        [JsonProperty("zip_code")] public string ZipCode { get; set; }
        [JsonProperty("city")] public string City { get; set; }
        [JsonProperty("country")] public string Country { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("phone")] public string Phone { get; set; }

        public T ToAnschrift<T>(T anschrift) where T : Anschrift
        {
            anschrift.Vorname = FirstName;
            anschrift.Nachname = LastName;
            anschrift.Firma = Company;
            anschrift.Email = Email;
            anschrift.Telefon = Phone;
            anschrift.Geschlecht = "Herr".Equals(Gender) ? Common.Enums.Geschlecht.Männlich : "Frau".Equals(Gender) ? Common.Enums.Geschlecht.Weiblich : Common.Enums.Geschlecht.Neutral;
            anschrift.Adresse = new Adresse
            {
                Straße = Street,
                Hausnummer = StreetNo,
                Anmerkung = AddressAdd,
                PLZ = ZipCode,
                Ort = City,
                Land = Land.GetLandFromIso(Country ?? "DE")
            };
            return anschrift;
        }
    }

    public class RakutenItems
    {
        [JsonProperty("item"), JsonConverter(typeof(RakutenListConverter<RakutenItem>))] public List<RakutenItem> Items { get; set; }
    }

    public class RakutenItem
    {
        [JsonProperty("product_id")] public string ProductId { get; set; }
        [JsonProperty("variant_id")] public string VariantId { get; set; }
        [JsonProperty("product_art_no")] public string ArtNo { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("qty")] public long Qty { get; set; }
        [JsonProperty("price")] public decimal Price { get; set; }
        [JsonProperty("price_sum")] public decimal PriceSum { get; set; }
    }

    /// <summary>
    /// The answers hold a single entry as an object and several as an array; both are read as a
    /// list.
    /// </summary>
    public class RakutenListConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(List<T>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
                return token.ToObject<List<T>>(serializer);
            if (token.Type == JTokenType.Object)
                return new List<T> { token.ToObject<T>(serializer) };
            return new List<T>();
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
