using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Draderel.Common.Interface;

namespace Draderel.Common.Exceptions
{
    /// <summary>
    /// Error reported for a single item (article, category, order ...). The predefined errors in
    /// the nested classes carry fixed codes from 10000 up, as their codes are stored in the
    /// database (UArtikel.ErrorCodes) and MarketplaceConnector passes codes of 10000 and above on
    /// unmapped; errors built from a bare message get code -1, the mark of an unknown error.
    /// </summary>
    [Serializable]
    public class ItemError
    {
        private static List<ItemError> catalog;

        public long Code { get; private set; }
        public string Message { get; private set; }
        /// <summary>Same as <see cref="Message" />.</summary>
        public string ErrorText => Message;
        /// <summary>Same as <see cref="Code" />.</summary>
        public long ErrorCode => Code;
        public ErrorValue Type { get; private set; }
        public object Param1 { get; private set; }
        public object Param2 { get; private set; }
        /// <summary>True when the error may be looked up (report, online help).</summary>
        public bool LookUp { get; private set; }
        public string Description { get; set; }
        public Link Link { get; set; }

        public ItemError(string message) : this(-1, message, ErrorValue.MarketplaceError, false)
        {
        }

        public ItemError(string message, bool lookUp) : this(-1, message, ErrorValue.MarketplaceError, lookUp)
        {
        }

        public ItemError(Exception exception) : this(exception, false)
        {
        }

        public ItemError(Exception exception, bool lookUp) : this(-1, exception == null ? string.Empty : exception.Message, ErrorValue.MarketplaceError, lookUp)
        {
        }

        public ItemError(long code, string message) : this(code, message, ErrorValue.MarketplaceError, false)
        {
        }

        public ItemError(long code, string message, bool lookUp) : this(code, message, ErrorValue.MarketplaceError, lookUp)
        {
        }

        public ItemError(long code, string message, object param1, object param2, bool lookUp) : this(code, message, ErrorValue.MarketplaceError, lookUp)
        {
            Param1 = param1;
            Param2 = param2;
        }

        public ItemError(long code, string message, ErrorValue type, bool lookUp)
        {
            Code = code;
            Message = message ?? string.Empty;
            Type = type;
            LookUp = lookUp;
        }

        public List<ItemError> ToList()
        {
            return new List<ItemError> { this };
        }

        /// <summary>
        /// "Code: Message", e.g. "10017: Article not found"; UArtikel.Error strips the code and the
        /// colon again before it stores the message.
        /// </summary>
        public override string ToString()
        {
            return Code + ": " + Message;
        }

        /// <summary>
        /// Errors with a known (positive) code are equal by code; unknown ones by message.
        /// </summary>
        public override bool Equals(object obj)
        {
            ItemError other = obj as ItemError;
            if (other == null || other.Code != Code)
            {
                return false;
            }
            return Code > 0 || string.Equals(Message, other.Message);
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        /// <summary>
        /// The predefined error with this code, or null.
        /// </summary>
        public static ItemError GetFromId(int id)
        {
            return Catalog.FirstOrDefault(error => error.Code == id);
        }

        /// <summary>
        /// The predefined error whose message the given text contains (case-insensitive), the
        /// longest such message winning ("Parent article not found" before "Article not found"), or null.
        /// </summary>
        public static ItemError TryGetUnknownError(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }
            return Catalog.Where(error => message.IndexOf(error.Message, StringComparison.OrdinalIgnoreCase) >= 0).OrderByDescending(error => error.Message.Length).FirstOrDefault();
        }

        private static List<ItemError> Catalog
        {
            get
            {
                if (catalog == null)
                {
                    var list = new List<ItemError>();
                    Collect(typeof(ItemError), list);
                    catalog = list;
                }
                return catalog;
            }
        }

        private static void Collect(Type type, List<ItemError> list)
        {
            foreach (Type nested in type.GetNestedTypes(BindingFlags.Public))
            {
                foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType == typeof(ItemError))
                    {
                        list.Add((ItemError)field.GetValue(null));
                    }
                }
                Collect(nested, list);
            }
        }

        public static class Artikel
        {
            public static class Allgemeines
            {
                public static readonly ItemError ArtNoIsNotUnique = new ItemError(10001, "Article number is not unique", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ArticleHasNoDescription = new ItemError(10002, "Article has no description", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoEan = new ItemError(10003, "Article has no EAN", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoManufacturer = new ItemError(10004, "Article has no manufacturer", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoManufacturerCountry = new ItemError(10005, "Article has no country of manufacture", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoName = new ItemError(10006, "Article has no name", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoPortalKat = new ItemError(10007, "Article has no portal category", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoPrice = new ItemError(10008, "Article has no price", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoStock = new ItemError(10009, "Article has no stock", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoTaric = new ItemError(10010, "Article has no TARIC code", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasNoWeight = new ItemError(10011, "Article has no weight", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleHasToManyKats = new ItemError(10012, "Article has too many categories", ErrorValue.AssertError, true);
                public static readonly ItemError ArticleIsBlacklisted = new ItemError(10013, "Article is blacklisted by the marketplace", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ArticleIsLocked = new ItemError(10014, "Article is locked by the marketplace", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ArticleLimitReached = new ItemError(10015, "Article limit of the licence reached", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ArticleNotActiveForThisShop = new ItemError(10016, "Article is not active for this shop", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ArticleNotFound = new ItemError(10017, "Article not found", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ArticleNotSellable = new ItemError(10018, "Article is not sellable", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ArticleProductDataInvalid = new ItemError(10019, "Product data of the article is invalid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ArticleWasSuppressed = new ItemError(10020, "Article was suppressed", ErrorValue.MarketplaceError, true);
                public static readonly ItemError AtLeastOneShopCategoryIsNeeded = new ItemError(10021, "At least one shop category is needed", ErrorValue.AssertError, true);
                public static readonly ItemError AvailabilityMustBeGreater0 = new ItemError(10022, "Availability must be greater than 0", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError EanNotUnique = new ItemError(10023, "EAN is not unique", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError EanNotValid = new ItemError(10024, "EAN is not valid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError IsbnNotValid = new ItemError(10025, "ISBN is not valid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError LieferzeitInvalid = new ItemError(10026, "Delivery time is invalid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ParameterNotValid = new ItemError(10027, "Parameter is not valid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PortalCategoryCantChanged = new ItemError(10028, "Portal category cannot be changed", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PortalCategoryInvalid = new ItemError(10029, "Portal category is invalid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PortalCategoryNotFound = new ItemError(10030, "Portal category not found", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ShippingGroupInvalid = new ItemError(10031, "Shipping group is invalid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ShippingGroupIsMissing = new ItemError(10032, "Shipping group is missing", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ShippingGroupNotFound = new ItemError(10033, "Shipping group not found", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ShopIdIsInvalid = new ItemError(10034, "Shop id is invalid", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ShopIdIsMissing = new ItemError(10035, "Shop id is missing", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ShopIdNotFound = new ItemError(10036, "Shop id not found", ErrorValue.MarketplaceError, true);
            }
            public static class Attribute
            {
                public static readonly ItemError AttributeIdMissing = new ItemError(10101, "Attribute id is missing", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError AttributeNotFound = new ItemError(10102, "Attribute not found", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError AttributePropertyOrValueMissing = new ItemError(10103, "Attribute property or value is missing", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError AttributeValueMissing = new ItemError(10104, "Attribute value is missing", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError CrossSellingAndArticleMustBeDifferent = new ItemError(10105, "Cross-selling article and article must be different", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError CrossSellingIdMissing = new ItemError(10106, "Cross-selling id is missing", ErrorValue.MarketplaceError, true);
                public static readonly ItemError CrossSellingIdNotFound = new ItemError(10107, "Cross-selling id not found", ErrorValue.MarketplaceError, true);
            }
            public static class Beschreibungen
            {
                public static readonly ItemError DescriptionNotFound = new ItemError(10201, "Description not found", ErrorValue.MarketplaceAssert, true);
            }
            public static class Bilder
            {
                public static readonly ItemError ArticleAlreadyGotPicture = new ItemError(10301, "Article already has this picture", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ArticleNotVisibleWithoutPictures = new ItemError(10302, "Article is not visible without pictures", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError GotNoPictureUrlOrBytes = new ItemError(10303, "Picture has neither URL nor data", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError Max10PicturesAllowed = new ItemError(10304, "At most 10 pictures are allowed", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError Max5PicturesAllowed = new ItemError(10305, "At most 5 pictures are allowed", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PictureCouldntBeLoadedFromUrl = new ItemError(10306, "Picture could not be loaded from URL", ErrorValue.MarketplaceError, true);
                public static readonly ItemError PictureCouldntBeStored = new ItemError(10307, "Picture could not be stored", ErrorValue.MarketplaceError, true);
                public static readonly ItemError PictureFormatNotAllowedUnknown = new ItemError(10308, "Picture format is not allowed or unknown", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PictureNotFound = new ItemError(10309, "Picture not found", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ReplacingPictureNotFound = new ItemError(10310, "Picture to replace not found", ErrorValue.MarketplaceError, true);
            }
            public static class Preise
            {
                public static readonly ItemError BasepriceUnitIsMissing = new ItemError(10401, "Base price unit is missing", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError CurrencyNotFound = new ItemError(10402, "Currency not found", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError InvalidBasepriceUnit = new ItemError(10403, "Base price unit is invalid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError InvalidBasepriceVolume = new ItemError(10404, "Base price volume is invalid", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PriceMustBeGreater0 = new ItemError(10405, "Price must be greater than 0", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError ReducedPriceMustBeSmallerNormalPrice = new ItemError(10406, "Reduced price must be smaller than the normal price", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError TaxError = new ItemError(10407, "Tax rate is invalid", ErrorValue.MarketplaceAssert, true);
            }
            public static class Varianten
            {
                public static readonly ItemError ParentNotFound = new ItemError(10501, "Parent article not found", ErrorValue.MarketplaceError, true);
                public static readonly ItemError PropertyChangeNotAllowed = new ItemError(10502, "Changing the variant properties is not allowed", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError PropertyNotAllowedOnArticleWithVariants = new ItemError(10503, "Property is not allowed on an article with variants", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError VariantDeletionNotAllowed = new ItemError(10504, "Deleting the variant is not allowed", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError VariantNoIsNotUnique = new ItemError(10505, "Variant number is not unique", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError VariantNotAllowedAsSingleArticle = new ItemError(10506, "Variant is not allowed as single article", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError VariantNotFound = new ItemError(10507, "Variant not found", ErrorValue.MarketplaceError, true);
                public static readonly ItemError VariantPropertyAlreadyInserted = new ItemError(10508, "Variant property already inserted", ErrorValue.MarketplaceError, true);
                public static readonly ItemError VariantPropertyMissing = new ItemError(10509, "Variant property is missing", ErrorValue.MarketplaceAssert, true);
                public static readonly ItemError VariantShopIdMissing = new ItemError(10510, "Shop id of the variant is missing", ErrorValue.MarketplaceError, true);
                public static readonly ItemError VariantValueAlreadyInserted = new ItemError(10511, "Variant value already inserted", ErrorValue.MarketplaceError, true);
                public static readonly ItemError VariantWasSuppressed = new ItemError(10512, "Variant was suppressed", ErrorValue.MarketplaceError, true);
            }
        }
        public static class Bestellungen
        {
            public static readonly ItemError CarrierIsNotAllowed = new ItemError(11001, "Carrier is not allowed", ErrorValue.MarketplaceAssert, true);
            public static readonly ItemError CarrierIsNotAllowedForThisCountry = new ItemError(11002, "Carrier is not allowed for this country", ErrorValue.MarketplaceAssert, true);
            public static readonly ItemError LieferscheinIsMissing = new ItemError(11003, "Delivery note is missing", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderAlreadyCancelled = new ItemError(11004, "Order already cancelled", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderAlreadyPaid = new ItemError(11005, "Order already paid", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderAlreadySent = new ItemError(11006, "Order already sent", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderCancelIsToEarly = new ItemError(11007, "Order cannot be cancelled yet", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderIdIsMissing = new ItemError(11008, "Order id is missing", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderIsntEditable = new ItemError(11009, "Order is not editable", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderNotFound = new ItemError(11010, "Order not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderSentIsToEarly = new ItemError(11011, "Order cannot be marked as sent yet", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderStateAlreadySet = new ItemError(11012, "Order state already set", ErrorValue.MarketplaceError, true);
            public static readonly ItemError PaketIsMissing = new ItemError(11013, "Parcel is missing", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ProductAlreadySent = new ItemError(11014, "Product already sent", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ProductNotfound = new ItemError(11015, "Product not found in order", ErrorValue.MarketplaceError, true);
            public static readonly ItemError SentNotPossibleBecauseOrderCancelled = new ItemError(11016, "Sending not possible because the order is cancelled", ErrorValue.MarketplaceError, true);
            public static readonly ItemError TrackingInvalid = new ItemError(11017, "Tracking number is invalid", ErrorValue.MarketplaceAssert, true);
            public static readonly ItemError TrackingIsMissing = new ItemError(11018, "Tracking number is missing", ErrorValue.MarketplaceAssert, true);
        }
        public static class Kategorien
        {
            public static readonly ItemError CategoryAlreadyExists = new ItemError(12001, "Category already exists", ErrorValue.MarketplaceError, true);
            public static readonly ItemError CategoryIdInvalid = new ItemError(12002, "Category id is invalid", ErrorValue.MarketplaceError, true);
            public static readonly ItemError CategoryIdIsMissing = new ItemError(12003, "Category id is missing", ErrorValue.MarketplaceError, true);
            public static readonly ItemError CategoryMustBeEmpty = new ItemError(12004, "Category must be empty", ErrorValue.MarketplaceError, true);
            public static readonly ItemError CategoryNoIsNotUnique = new ItemError(12005, "Category number is not unique", ErrorValue.MarketplaceAssert, true);
            public static readonly ItemError CategoryNotFound = new ItemError(12006, "Category not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError CategoryTryLaterAgain = new ItemError(12007, "Category cannot be processed now, try again later", ErrorValue.MarketplaceError, true);
            public static readonly ItemError CategoryWasSuppressed = new ItemError(12008, "Category was suppressed", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ParentCategoryNotFound = new ItemError(12009, "Parent category not found", ErrorValue.MarketplaceError, true);
        }
        public static class Logistican
        {
            public static readonly ItemError AlreadyInLogistics = new ItemError(13001, "Shipment is already in logistics", ErrorValue.MarketplaceError, true);
            public static readonly ItemError BestellungNotFound = new ItemError(13002, "Order not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError LabelAlreadyInProcess = new ItemError(13003, "Label is already being processed", ErrorValue.MarketplaceError, true);
            public static readonly ItemError LieferadresseNotFound = new ItemError(13004, "Delivery address not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError LieferscheinNotFound = new ItemError(13005, "Delivery note not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError LogistikerNotAllowed = new ItemError(13006, "Carrier is not allowed", ErrorValue.MarketplaceError, true);
            public static readonly ItemError LogistikerNotFound = new ItemError(13007, "Carrier not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError LogistikerNotSupported = new ItemError(13008, "Carrier is not supported", ErrorValue.MarketplaceError, true);
            public static readonly ItemError NachnahmeNotSupported = new ItemError(13009, "Cash on delivery is not supported", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ParcelNotFound = new ItemError(13010, "Parcel not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError TrackingAlreadySet = new ItemError(13011, "Tracking number already set", ErrorValue.MarketplaceError, true);
            public static readonly ItemError UnknownLogisticanError = new ItemError(13012, "Unknown logistics error", ErrorValue.MarketplaceError, true);
            public static readonly ItemError VersandAlreadyCancelled = new ItemError(13013, "Shipment already cancelled", ErrorValue.MarketplaceError, true);
            public static readonly ItemError VersandAlreadyPrinted = new ItemError(13014, "Shipment label already printed", ErrorValue.MarketplaceError, true);
            public static readonly ItemError VersandArtNotFound = new ItemError(13015, "Shipping method not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError VersandNotFound = new ItemError(13016, "Shipment not found", ErrorValue.MarketplaceError, true);
            public static readonly ItemError WrongWorkstation = new ItemError(13017, "Wrong workstation", ErrorValue.MarketplaceError, true);
        }
        public static class Translation
        {
            public static readonly ItemError LimitExceeded = new ItemError(14001, "Translation limit exceeded", ErrorValue.MarketplaceError, true);
            public static readonly ItemError NotActivated = new ItemError(14002, "Translation is not activated", ErrorValue.MarketplaceError, true);
        }
        public static class Sonstiges
        {
            public static readonly ItemError ErrorOnAsserting = new ItemError(15001, "Error while checking the item", ErrorValue.AssertError, true);
            public static readonly ItemError InternalSonstiges = new ItemError(15002, "Internal error of the marketplace", ErrorValue.MarketplaceError, true);
            public static readonly ItemError NeedleIsInvalid = new ItemError(15003, "Search value is invalid", ErrorValue.MarketplaceError, true);
            public static readonly ItemError NeedleMissing = new ItemError(15004, "Search value is missing", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OfferCreationError = new ItemError(15005, "Offer could not be created", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OfferNotActivatedYet = new ItemError(15006, "Offer is not activated yet", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderIsInvalid = new ItemError(15007, "Order is invalid", ErrorValue.MarketplaceError, true);
            public static readonly ItemError OrderMissing = new ItemError(15008, "Order is missing", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ProductActivationError = new ItemError(15009, "Product could not be activated", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ProductCreationError = new ItemError(15010, "Product could not be created", ErrorValue.MarketplaceError, true);
            public static readonly ItemError ProductNotActivatedYet = new ItemError(15011, "Product is not activated yet", ErrorValue.MarketplaceError, true);
            public static readonly ItemError SearchFieldIsInvalid = new ItemError(15012, "Search field is invalid", ErrorValue.MarketplaceError, true);
            public static readonly ItemError Unknown = new ItemError(15013, "Unknown error", ErrorValue.MarketplaceError, true);
            public static readonly ItemError WaitingForOfferDeletion = new ItemError(15014, "Waiting for the offer to be deleted", ErrorValue.MarketplaceError, true);
            public static readonly ItemError WawiVersionTooNew = new ItemError(15015, "Wawi version is too new", ErrorValue.MarketplaceError, true);
            public static class Authentifizierung
            {
                public static readonly ItemError ApiKeyExhaustedToday = new ItemError(15101, "API key exhausted for today", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ApiKeyHasntRights = new ItemError(15102, "API key has no rights for this action", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ApiKeyInvalid = new ItemError(15103, "API key is invalid", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ApiKeyIsBlocked = new ItemError(15104, "API key is blocked", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ApiKeyMissing = new ItemError(15105, "API key is missing", ErrorValue.MarketplaceError, true);
                public static readonly ItemError CredentialsInvalid = new ItemError(15106, "Credentials are invalid", ErrorValue.MarketplaceError, true);
                public static readonly ItemError TokenInvalid = new ItemError(15107, "Token is invalid", ErrorValue.MarketplaceError, true);
            }
            public static class Kommunikation
            {
                public static readonly ItemError ApiInternalError = new ItemError(15201, "Internal error of the API", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ApiMethodNotValid = new ItemError(15202, "API method is not valid", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ArtikelMaxUploadOncePerDay = new ItemError(15203, "Article may be uploaded only once per day", ErrorValue.MarketplaceError, true);
                public static readonly ItemError DailyApiLimitReached = new ItemError(15204, "Daily API limit reached", ErrorValue.MarketplaceError, true);
                public static readonly ItemError DailyCSVLimitReached = new ItemError(15205, "Daily CSV limit reached", ErrorValue.MarketplaceError, true);
                public static readonly ItemError NoProductsInRequest = new ItemError(15206, "No products in request", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ParameterHasInvalidValue = new ItemError(15207, "Parameter has an invalid value", ErrorValue.MarketplaceError, true);
                public static readonly ItemError ParameterIsMissing = new ItemError(15208, "Parameter is missing", ErrorValue.MarketplaceError, true);
            }
            public static class Format
            {
                public static readonly ItemError InvalidFormatDateTime = new ItemError(15301, "Date/time has an invalid format", ErrorValue.MarketplaceError, true);
            }
        }
    }
}
