/*
 * Wraps a generic article so that its free-form attributes, looked up by title in
 * ArtikelAttribute, come out as the typed or string values an offer needs, and groups per-mode
 * delivery settings in a separate Delivery class. Almost every property computes its value on the
 * first read and caches it in a backing field; a sentinel (null, empty string or a negative
 * number) marks "not yet computed". When an attribute is missing, First throws; the exception is
 * logged and a fallback is used instead. The fallback differs per property, so missing attributes
 * do not all behave alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CDiscountAPI;
using Draderel.Common;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Marketplace.Cdiscount;
using Draderel.Utils;

namespace Draderel.Marketplace.CDiscount {
    /// <summary>
    /// Offer view of an Artikel; each getter reads the inherited attribute list, price and
    /// condition fields on demand and does no work until it is read.
    /// </summary>
    class CdiscountArtikel : Artikel {
        public OfferStateEnum OfferState { get; set; }
        private string _packaging;
        public string Packaging {
            get {
                // An empty cache means "not computed", so a value that maps to the empty default
                // is looked up again on every read.
                if (string.IsNullOrEmpty(_packaging)) {
                    try {
                        // Matching is case-insensitive through ToLower, so "LITER" gives "Liter";
                        // "m2" and "m²" both give "m²", and any other value gives an empty string.
                        switch (ArtikelAttribute.First(attribut => attribut.Titel.Equals("PackagingUnit")).Wert.ToLower()) {
                            case "liter":
                                _packaging = "Liter";
                                break;
                            case "kilo":
                                _packaging = "Kilo";
                                break;
                            case "m2":
                            case "m²":
                                _packaging = "m²";
                                break;
                            case "m3":
                            case "m³":
                                _packaging = "m³";
                                break;
                            default:
                                _packaging = "";
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                        // A missing PackagingUnit attribute, or a null Wert that makes ToLower
                        // throw, ends here and gives "kg". Unlike the empty default, this value is
                        // non-empty and stays cached.
                        _packaging = "kg";
                    }
                }
                return _packaging;
            }
        }

        private Delivery _delivery;

        public Delivery Delivery {
            get {
                if (_delivery == null) {
                    // Built once from the same attribute list reference; the setter can replace
                    // it, and the replacement is never rebuilt.
                    _delivery = new Delivery(ArtikelAttribute);
                }
                return _delivery;
            }
            set { _delivery = value; }
        }

        private int _preparationTime = -1;

        private string _autoSetToBestOffer;
        private decimal _lowestAllowedPrice = -1;
        private decimal _discount = -1;
        private string _promotionType;
        private Steuer _ecoTax;
        private Steuer _deaTax;
        private string _discountStartDate;
        private string _discountEndDate;
        private string _cDiscount;
        private string _cDiscountPro;
        private string _productCondition;

        public string CDiscount
        {
            get
            {
                // The value is looked up once and cached, so later reads return the same result.
                var flag = false;
                if (string.IsNullOrEmpty(_cDiscount))
                {
                    try
                    {
                        // If parsing fails, flag stays false, so the assignment below writes "No".
                        // Only a literal "true" in any casing yields "Yes".
                        if (!bool.TryParse(ArtikelAttribute.First(attribut => attribut.Titel.Equals("CDiscount")).Wert, out flag))
                        {
                            _cDiscount = "No";
                        }

                        _cDiscount = flag ?  "Yes" : "No";
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                        // A missing attribute gives "Yes".
                        _cDiscount = "Yes";
                    }
                }

                return _cDiscount;
            }
        }

        public string CDiscountPro
        {
            get
            {
                if (string.IsNullOrEmpty(_cDiscountPro))
                {
                    try
                    {
                        int flag;
                        // Only the integer 1 gives "Yes". Text such as "true" fails to parse,
                        // leaves flag at 0, and ends as "No".
                        if (!int.TryParse(ArtikelAttribute.First(attribut => attribut.Titel.Equals("CDiscountPro")).Wert, out flag))
                        {
                            _cDiscountPro = "No";
                        }

                        _cDiscountPro = flag == 1 ?  "Yes" : "No";
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                        _cDiscountPro = "No";
                    }
                }

                return _cDiscountPro;
            }
        }

        public string ProductNature {
            // IsVako decides between variant and standard product nature.
            get { return IsVako ? "Variant" : "Standard"; }
        }

        public int CategoryCode {
            get { return GetCDiscountCategoryCode(Kategorien); }
        }

        public int PreparationTime {
            get {
                // Zero or negative counts as not computed. A failed TryParse writes 0 into the
                // field, and the clamp below then replaces it with 1.
                if (_preparationTime <= 0) {
                    try {
                        int.TryParse(
                            ArtikelAttribute.First(
                                attribut => attribut.Titel.Equals("PreparationTime")).Wert, out _preparationTime);
                    }
                    catch (Exception e) {
                        Log.Warning(e);
                        _preparationTime = 1;
                    }
                }
                // The result is always clamped to 1..10 and stored, so later reads skip the
                // lookup. For example, "15" gives 10, "abc" gives 1 and "4" gives 4.
                if (_preparationTime <= 0)
                    _preparationTime = 1;
                else if (_preparationTime > 10)
                    _preparationTime = 10;
                return _preparationTime;
            }
        }
        public string AutoSetToBestOffer {
            get
            {
                if (string.IsNullOrEmpty(_autoSetToBestOffer))
                {
                    try
                    {
                        var temp = false;
                        // Unlike CDiscount, a missing attribute here gives "No", and so does an
                        // unparseable value.
                        if (!bool.TryParse(ArtikelAttribute.First(attribut => attribut.Titel.Equals("AutoSetToBestOffer")).Wert, out temp)) {
                            _autoSetToBestOffer = "No";
                        }
                        else {
                            _autoSetToBestOffer = temp ? "Yes" : "No";
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                        _autoSetToBestOffer = "No";
                    }
                }

                return _autoSetToBestOffer;
            }
        }

        public decimal? LowestAllowedPrice {
            get {
                // A negative value means not computed. A parsed negative value, or -1 after a
                // missing attribute, therefore triggers a new lookup on the next read.
                if (_lowestAllowedPrice < 0) {
                    try {
                        // An attribute that is present but unparseable falls back to the article's
                        // regular Preis.
                        if (!decimal.TryParse(ArtikelAttribute.First(attribut => attribut.Titel.Equals("LowestAllowedPrice")).Wert, out _lowestAllowedPrice))
                            _lowestAllowedPrice = Preis;
                    }
                    catch (Exception e) {
                        Log.Warning(e);
                        // A missing attribute returns -1 and not null, even though the property
                        // type is nullable.
                        _lowestAllowedPrice = -1;
                    }
                }
                return _lowestAllowedPrice;
            }
        }
        public string DiscountStartDate {
            get {
                // Only null means not computed, so an empty string for a missing SonderpreisStart
                // is cached too. The format is year-month-day, then "T", then hour:minute, with no
                // seconds or zone.
                if (_discountStartDate == null)
                    _discountStartDate = SonderpreisStart != null ? $"{SonderpreisStart:yyyy}-{SonderpreisStart:MM}-{SonderpreisStart:dd}T{SonderpreisStart:HH}:{SonderpreisStart:mm}" : string.Empty;

                return _discountStartDate;
            }
        }
        public string DiscountEndDate {
            get {
                if (_discountEndDate == null)
                    _discountEndDate = SonderpreisEnde != null ? $"{SonderpreisEnde:yyyy}-{SonderpreisEnde:MM}-{SonderpreisEnde:dd}T{SonderpreisEnde:HH}:{SonderpreisEnde:mm}" : string.Empty;
                return _discountEndDate;
            }
        }
        public decimal Discount {
            get {
                // Once a non-negative percentage is cached it is reused. A -1 result from
                // GetDiscountPercentage is not cached and is recomputed on each read.
                if (_discount >= 0)
                    return _discount;

                _discount = GetDiscountPercentage();

                return _discount;
                }
        }
        public string PromotionType {
            get {
                if (!string.IsNullOrEmpty(_promotionType))
                    return _promotionType;

                try {
                    // The raw Wert is kept as-is unless it matches one of the known spellings
                    // below.
                    _promotionType = ArtikelAttribute.First(attribut => attribut.Titel.Equals("PromotionType")).Wert;
                    // Comparison is case-insensitive: "FLASH" becomes "Flash sale" and "sale"
                    // becomes "Sales".
                    if (_promotionType.ToLower() == "flash sale" || _promotionType.ToLower() == "flash") {
                        _promotionType = "Flash sale";
                    }
                    else if (_promotionType.ToLower() == "sales" || _promotionType.ToLower() == "sale") {
                        _promotionType = "Sales";
                    }
                }
                catch (Exception e) {
                    Log.Warning(e);
                    // A missing attribute yields null, and because the cache is still empty the
                    // lookup is retried on the next read.
                    _promotionType = null;
                }

                return _promotionType;
            }
        }
        public Steuer EcoTax {
            get {
                if (_ecoTax == null) {
                    try {
                        decimal tax;
                        // An unparseable value leaves tax at 0 and still goes through GetSteuer.
                        // Only a missing attribute takes the catch path, which builds new
                        // Steuer(0) directly.
                        decimal.TryParse(ArtikelAttribute.First(attribut => attribut.Titel.Equals("EcoTax")).Wert, out tax);
                        _ecoTax = Steuer.GetSteuer(tax);
                    }
                    catch (Exception e) {
                        Log.Warning(e);
                        _ecoTax = new Steuer(0);
                    }
                }
                return _ecoTax;
            }
        }
        public Steuer DeaTax {
            get {
                if (_deaTax == null) {
                    try {
                        decimal tax;
                        // Same handling as EcoTax, but reading the "DeaTax" attribute.
                        decimal.TryParse(ArtikelAttribute.First(attribut => attribut.Titel.Equals("DeaTax")).Wert, out tax);
                        _deaTax = Steuer.GetSteuer(tax);
                    }
                    catch (Exception e) {
                        Log.Warning(e);
                        _deaTax = new Steuer(0);
                    }
                }
                return _deaTax;
            }
        }

        public string ProductCondition {
            get {
                if (string.IsNullOrEmpty(_productCondition))
                    _productCondition = GetProductConditionFromCondition(Condition);
                return _productCondition;
            }
        }
        private decimal GetDiscountPercentage() {
            // A discount exists only when PreisReduziert is positive; otherwise -1 signals "no
            // discount" to Discount.
            if (PreisReduziert > 0)
                return MathUtils.GetPercentageDifference(Preis, PreisReduziert);
            return -1;
        }

        private string GetProductConditionFromCondition(Draderel.Common.Enums.Condition condition) {
            // Several internal packaged and damaged-packaging conditions collapse onto a few
            // condition labels. Any value not listed maps to "New - New".
            switch (condition) {
                case Draderel.Common.Enums.Condition.neu:
                    return "New - New";
                case Draderel.Common.Enums.Condition.verpackungschaden:
                case Draderel.Common.Enums.Condition.wieNeu:
                    return "Used - As new";
                case Draderel.Common.Enums.Condition.sehrGut:
                case Draderel.Common.Enums.Condition.GutSchlechteVerpackung:
                case Draderel.Common.Enums.Condition.NeuAbgepackt:
                    return "Used - Really good state";
                case Draderel.Common.Enums.Condition.gut:
                case Draderel.Common.Enums.Condition.GutAbgepackt:
                case Draderel.Common.Enums.Condition.SehrGutAbgepackt:
                case Draderel.Common.Enums.Condition.AlsNeuAbgepackt:
                    return "Used - Good state";
                case Draderel.Common.Enums.Condition.akzeptabel:
                case Draderel.Common.Enums.Condition.AkzeptabelAbgepackt:
                    return "Used - Acceptable state";
                default:
                    return "New - New";
            }
        }

        private int GetCDiscountCategoryCode(List<Kategorie> kategorien) {
            return -1;
        }
    }

    /// <summary>
    /// Holds one lazily built DeliveryInfo per delivery mode, all sharing the attribute list passed
    /// in. Each instance is created on first access and then reused.
    /// </summary>
    public class Delivery {
        private List<ArtikelAttribut> _artikelAttribute;

        /// <summary>
        /// The list is stored by reference, so attribute changes made before a mode's first access
        /// are seen by that mode's DeliveryInfo.
        /// </summary>
        public Delivery(List<ArtikelAttribut> artikelAttribute) {
            _artikelAttribute = artikelAttribute;
        }

        private DeliveryInfo _standard;
        public DeliveryInfo Standard {
            get {
                if (_standard == null) {
                    // The other mode properties below follow the same create-once pattern, each
                    // with its own DeliveryModes value.
                    _standard = new DeliveryInfo(DeliveryModes.Standard, _artikelAttribute);
                }
                return _standard;
            }
        }


        private DeliveryInfo _registered;
        public DeliveryInfo Registered {
            get {
                if (_registered == null) {
                    _registered = new DeliveryInfo(DeliveryModes.Registered, _artikelAttribute);
                }
                return _registered;
            }
        }

        private DeliveryInfo _tracked;
        public DeliveryInfo Tracked {
            get {
                if (_tracked == null) {
                    _tracked = new DeliveryInfo(DeliveryModes.Tracked, _artikelAttribute);
                }
                return _tracked;
            }
        }

        private DeliveryInfo _comfort;
        public DeliveryInfo Comfort {
            get {
                if (_comfort == null) {
                    _comfort = new DeliveryInfo(DeliveryModes.Comfort, _artikelAttribute);
                }
                return _comfort;
            }
        }

        private DeliveryInfo _eco;
        public DeliveryInfo Eco {
            get {
                if (_eco == null) {
                    _eco = new DeliveryInfo(DeliveryModes.Eco, _artikelAttribute);
                }
                return _eco;
            }
        }

        private DeliveryInfo _usual;
        public DeliveryInfo Usual {
            get {
                if (_usual == null) {
                    _usual = new DeliveryInfo(DeliveryModes.Usual, _artikelAttribute);
                }
                return _usual;
            }
        }

        private DeliveryInfo _express;
        public DeliveryInfo Express {
            get {
                if (_express == null) {
                    _express = new DeliveryInfo(DeliveryModes.Express, _artikelAttribute);
                }
                return _express;
            }
        }

        private DeliveryInfo _soColissimo;
        public DeliveryInfo SoColissimo {
            get {
                if (_soColissimo == null) {
                    _soColissimo = new DeliveryInfo(DeliveryModes.SoColissimo, _artikelAttribute);
                }
                return _soColissimo;
            }
        }

        private DeliveryInfo _mondialRelay;
        public DeliveryInfo MondialRelay {
            get {
                if (_mondialRelay == null) {
                    _mondialRelay = new DeliveryInfo(DeliveryModes.MondialRelay, _artikelAttribute);
                }
                return _mondialRelay;
            }
        }

        private DeliveryInfo _relaisColis;
        public DeliveryInfo RelaisColis {
            get {
                if (_relaisColis == null) {
                    _relaisColis = new DeliveryInfo(DeliveryModes.RelaisColis, _artikelAttribute);
                }
                return _relaisColis;
            }
        }
    }
}
