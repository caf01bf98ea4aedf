/*
 * Turns warehouse article objects into XML-serializable product description and offer records for
 * a marketplace upload. The ProductDescription constructors read an Artikel, or a VakoArtikel
 * variant together with its parent Artikel. They clean and length-limit the name and texts,
 * collect images and attributes, and log and continue past most per-step failures so that one bad
 * field does not drop the whole record. The variant constructor first runs the plain constructor
 * on the variant cast to Artikel, then overwrites the name, texts and manufacturer and adds
 * variant attributes and a group code. ProductOffer formats price, tax group, stock, delivery time
 * and shipping class for serialization, and ToArtikel reads a few of those values back into a new
 * Artikel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL;
// ReSharper disable InconsistentNaming

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    /// <summary>
    /// Root product element; the id, EAN and manufacturer properties are written in the common
    /// schema namespace, while the remaining elements use the default namespace.
    /// </summary>
    [XmlType(TypeName = "productDescription")]
    public class ProductDescription
    {
        [XmlElement(ElementName = "productId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string ProductId { get; set; }

        /// <summary>
        /// IsNullable = false means a null Ean is omitted from the XML instead of being written as
        /// a nil element, which is the case for every article that is not new or has no EAN.
        /// </summary>
        [XmlElement(ElementName = "ean", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common", IsNullable = false)]
        public string Ean { get; set; }

        [XmlElement(ElementName = "manufacturerName", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string ManufacturerName { get; set; }

        [XmlElement(ElementName = "manufacturerPN", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string ManufacturerProductNumber { get; set; }

        [XmlElement(ElementName = "variantGroupInfo")]
        public VariantGroupInfo VariantGroupInfo { get; set; }

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "shortDescription")]
        public string ShortDescription { get; set; }

        [XmlElement(ElementName = "longDescription")]
        public string LongDescription { get; set; }

        /// <summary>
        /// A List marked with XmlElement serializes as repeated image elements with no wrapper
        /// element, and the same applies to Attributes and CategoryDeletions.
        /// </summary>
        [XmlElement(ElementName = "image")]
        public List<Image> Images { get; set; }

        [XmlElement(ElementName = "marketplaceCategory")]
        public Category MarketplaceCategory { get; set; }

        [XmlElement(ElementName = "shopCategory")]
        public Category ShopCategory { get; set; }

        [XmlElement(ElementName = "attribute")]
        public List<Attribute> Attributes { get; set; }

        [XmlElement(ElementName = "deletions")]
        public List<CategoryDeletion> CategoryDeletions { get; set; }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer for deserialization; it leaves every
        /// property null.
        /// </summary>
        public ProductDescription() { }

        /// <summary>
        /// The chained constructor runs first on the variant cast to Artikel, so ProductId, images,
        /// category and a first attribute set come from the variant itself, and its early return on
        /// an empty name does not stop this body from running.
        /// </summary>
        public ProductDescription(DatabaseConnector wawi, UShop shop, Artikel artikel, VakoArtikel vakoArtikel) : this(wawi, shop, (Artikel) vakoArtikel)
        {
            try
            {
                // This overwrites the EAN that the chained constructor already took from the same
                // object, but here it is not passed through Cut.
                if (vakoArtikel.Condition == Condition.neu && vakoArtikel.Ean.HasContent())
                    Ean = vakoArtikel.Ean;
            }
            catch (Exception exception)
            {
                Log.Warning(exception, shop);
            }

            // The variant name is preferred and the parent name is the fallback; it is cut to 100
            // before the prefixes are removed, so the prefixes count against that length.
            Name = (vakoArtikel.Name.HasContent() ? vakoArtikel.Name : artikel.Name).Cut(100, maxPoints: Points.ThreeThird);
            Name = Name.Replace(VakoArtikel.VariantPrefix, string.Empty);

            Name = Name.Replace(VakoArtikel.VakoPrefix, string.Empty);
            Name = Name.Replace(Artikel.ArticlePrefix, string.Empty);
            Name = Name.Replace(Artikel.EmulatedPrefix, string.Empty);
            Name = Name.Replace(Artikel.EmulatedVakoChilds, string.Empty);
            Name = Name.Replace(Artikel.RawPrefix, string.Empty);

            Name = Name.Trim();

            // With an empty cleaned name this constructor stops here, keeping whatever the chained
            // constructor already set but skipping the variant texts, attributes and group code.
            if (!Name.HasContent())
                return;

            // The condition text is added after the cut, so the final name can be longer than 100
            // characters.
            if (vakoArtikel.Condition != Condition.neu)
                Name = $"{vakoArtikel.ConditionText}: {Name}";

            try
            {
                // Unlike the plain constructor, only the manufacturer name is required here, and
                // the MPN is added when present without being cut.
                if (vakoArtikel.Condition == Condition.neu && vakoArtikel.Hersteller != null && vakoArtikel.Hersteller.Name.HasContent(true))
                {
                    ManufacturerName = vakoArtikel.Hersteller.Name.Cut(100, maxPoints: Points.ThreeThird);
                    if (vakoArtikel.Mpn.HasContent(true))
                        ManufacturerProductNumber = vakoArtikel.Mpn;
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, shop);
            }

            // Short text pipeline: line breaks become spaces, HTML is stripped, newlines are
            // replaced, entities are decoded, and the result is cut to 200 characters.
            if (vakoArtikel.KurzBeschreibung.HasContent(true))
            {
                ShortDescription = vakoArtikel.KurzBeschreibung
                                              .ReplaceBr(" ")
                                              .StripHtml()
                                              .ReplaceNewLine()
                                              .convertHtmlEncoded()
                                              .Cut(200, maxPoints: Points.ThreeThird);

                // The long description keeps the raw description including its HTML, with a
                // placeholder constant when it is empty, and it is cut to 4000 characters inside
                // DoCatched so that a failure here does not abort the constructor.
                ExceptionUtils.DoCatched(() => LongDescription = (vakoArtikel.Beschreibung.HasContent(true) ? vakoArtikel.Beschreibung : Constants.BeschreibungFolgt).Cut(4000, maxPoints: Points.ThreeThird), false);
            }
            else
            {
                // Without a short text the short description is derived from the long description,
                // but only if it still has content once HTML is stripped; otherwise the short
                // placeholder constant is used.
                ShortDescription = vakoArtikel.Beschreibung.StripHtml().HasContent(true) ? vakoArtikel.Beschreibung
                                                                                                      .ReplaceBr(" ")
                                                                                                      .StripHtml()
                                                                                                      .ReplaceNewLine()
                                                                                                      .convertHtmlEncoded()
                                                                                                      .Cut(200, maxPoints: Points.ThreeThird) : Constants.KurzBeschreibungFolgt;
                ExceptionUtils.DoCatched(() => LongDescription = (vakoArtikel.Beschreibung.HasContent(true) ? vakoArtikel.Beschreibung : Constants.BeschreibungFolgt).Cut(4000, maxPoints: Points.ThreeThird), false);
            }

            // The condition header plus a blank line is prepended and the whole text is cut again,
            // so a long description near 4000 characters loses its tail to make room for the
            // header.
            if (vakoArtikel.Condition != Condition.neu)
                LongDescription = ($"Zustand: {vakoArtikel.ConditionText}{Environment.NewLine}{Environment.NewLine}" + LongDescription).Cut(4000, maxPoints: Points.ThreeThird);

            // The parent's attributes are merged in after the variant's own attributes, which the
            // chained constructor added; AddAttributes skips any name that is already present, so
            // the variant's values win.
            AddAttributes(artikel, shop);

            if (vakoArtikel.Condition != Condition.neu)
            {
                try
                {
                    // Condition mapping: demoWare gives "Demoware", verpackungschaden gives
                    // "Verpackungsschäden", überholt gives "Refurbished", and any other non-new
                    // condition gives "B-Ware".
                    var zustand = new Attribute
                    {
                        Code = "strict_B-Ware",
                        Name = "Zustand",
                        Value = vakoArtikel.Condition == Condition.demoWare ? "Demoware" : vakoArtikel.Condition == Condition.verpackungschaden ? "Verpackungsschäden" : vakoArtikel.Condition == Condition.überholt ? "Refurbished" : "B-Ware"
                    };
                    Attributes.Add(zustand);
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, shop);
                }
            }

            // Each variant property becomes an attribute flagged Variant; null entries, null
            // values and empty names or values are logged and skipped, and these attributes are
            // not de-duplicated by name.
            foreach (var wertEigenschaft in vakoArtikel.Eigenschaften)
            {
                try
                {
                    if (Attributes == null)
                        Attributes = new List<Attribute>();

                    if (wertEigenschaft == null)
                    {
                        Log.Warning("wertEigenschaft is null", shop);
                        continue;
                    }

                    if (wertEigenschaft.Wert == null)
                    {
                        Log.Warning("wertEigenschaft.Wert is null", shop);
                        continue;
                    }

                    if (wertEigenschaft.Name.HasContent() && wertEigenschaft.Wert.Wert.HasContent())
                    {
                        try
                        {
                            // Code keeps the full property name while Name and Value are cut to
                            // 100 characters.
                            var attribute = new Attribute
                            {
                                Code = wertEigenschaft.Name,
                                Variant = true,
                                Name = wertEigenschaft.Name.Cut(100, maxPoints: Points.ThreeThird),
                                Value = wertEigenschaft.Wert.Wert.Cut(100, maxPoints: Points.ThreeThird)
                            };
                            Attributes.Add(attribute);
                        }
                        catch (Exception exception)
                        {
                            Log.Warning(exception, shop);
                        }
                    }
                    else
                    {
                        Log.Warning("wertEigenschaft.Name or wertEigenschaft.Wert.Wert is null", shop);
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, shop);
                }
            }

            try
            {
                // Groups variants under the parent's id: WawiId 42 gives "variantgroup-42", and a
                // WawiId of 0 or less falls back to ShopId, so "ABC" gives "variantgroup-ABC".
                var globalID = new VariantGroupInfo
                {
                    Code = $"variantgroup-{(artikel.WawiId > 0 ? artikel.WawiId.ToString() : artikel.ShopId)}"
                };
                VariantGroupInfo = globalID;
            }
            catch (Exception exception)
            {
                Log.Warning("Problems on creating variantGroupInfo", shop);
                Log.Warning(exception, shop);
            }
        }

        /// <summary>
        /// Builds the description for a plain article; each optional section is wrapped so that its
        /// failure is logged and the remaining sections still run.
        /// </summary>
        public ProductDescription(DatabaseConnector wawi, UShop shop, Artikel artikel)
        {
            // Points.Zero is passed for the id and the EAN, while the free-text fields use
            // ThreeThird.
            ProductId = artikel.ShopId.Cut(100, maxPoints: Points.Zero);
            try
            {
                if (artikel.Condition == Condition.neu && artikel.Ean.HasContent())
                    Ean = artikel.Ean.Cut(13, maxPoints: Points.Zero);
            }
            catch (Exception exception)
            {
                Log.Warning(exception, shop);
            }

            // Same name cleanup as the variant constructor: cut to 100, remove the internal
            // prefixes, trim, and return early when nothing is left, which leaves texts, category,
            // images and attributes null.
            Name = artikel.Name.Cut(100, maxPoints: Points.ThreeThird);
            Name = Name.Replace(VakoArtikel.VariantPrefix, string.Empty);

            Name = Name.Replace(VakoArtikel.VakoPrefix, string.Empty);
            Name = Name.Replace(Artikel.ArticlePrefix, string.Empty);
            Name = Name.Replace(Artikel.EmulatedPrefix, string.Empty);
            Name = Name.Replace(Artikel.EmulatedVakoChilds, string.Empty);
            Name = Name.Replace(Artikel.RawPrefix, string.Empty);

            Name = Name.Trim();

            if (!Name.HasContent())
                return;

            if (artikel.Condition != Condition.neu)
                Name = $"{artikel.ConditionText}: {Name}";

            try
            {
                // Manufacturer data is sent only for new goods and only when both the MPN and the
                // manufacturer name are present, so a missing MPN also drops the manufacturer
                // name.
                if (artikel.Condition == Condition.neu && artikel.Hersteller != null && artikel.Mpn.HasContent() && artikel.Hersteller.Name.HasContent())
                {
                    ManufacturerName = artikel.Hersteller.Name.Cut(100, maxPoints: Points.ThreeThird);
                    ManufacturerProductNumber = artikel.Mpn.Cut(100, maxPoints: Points.ThreeThird);
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, shop);
            }

            if (artikel.KurzBeschreibung.HasContent())
            {
                ShortDescription = artikel.KurzBeschreibung
                                          .ReplaceBr(" ")
                                          .StripHtml()
                                          .ReplaceNewLine()
                                          .convertHtmlEncoded()
                                          .Cut(200, maxPoints: Points.ThreeThird);

                ExceptionUtils.DoCatched(() => LongDescription = (artikel.Beschreibung.HasContent() ? artikel.Beschreibung : Constants.BeschreibungFolgt).Cut(4000, maxPoints: Points.ThreeThird), false);
            }
            else
            {
                ShortDescription = artikel.Beschreibung.StripHtml().HasContent() ? artikel.Beschreibung
                                                                                          .ReplaceBr(" ")
                                                                                          .StripHtml()
                                                                                          .ReplaceNewLine()
                                                                                          .convertHtmlEncoded()
                                                                                          .Cut(200, maxPoints: Points.ThreeThird) : Constants.KurzBeschreibungFolgt;
                ExceptionUtils.DoCatched(() => LongDescription = (artikel.Beschreibung.HasContent() ? artikel.Beschreibung : Constants.BeschreibungFolgt).Cut(4000, maxPoints: Points.ThreeThird), false);
            }

            if (artikel.Condition != Condition.neu)
                LongDescription = ($"Zustand: {artikel.ConditionText}{Environment.NewLine}{Environment.NewLine}" + LongDescription).Cut(4000, maxPoints: Points.ThreeThird);

            // A marketplace category is set only when the article has a portal id; ShopCategory is
            // never set in this constructor.
            if (artikel.PortalId.HasContent())
                MarketplaceCategory = new Category
                {
                    Code = artikel.PortalId
                };

            if (Images == null)
                Images = new List<Image>();
            try
            {
                // Only images that are accepted and added increase imageCounter, so skipped images
                // do not use up the MAXIMUMIMAGECOUNT slots, and the loop breaks as soon as the
                // count reaches that maximum.
                int imageCounter = 0;
                foreach (var artikelBild in artikel.ArtikelBilder)
                {
                    if (imageCounter <= UploadRequest.MAXIMUMIMAGECOUNT)
                    {
                        // An image is kept only if the warehouse check reports it as present, its
                        // URL is non-empty and at most 512 characters long, and that URL is not
                        // already in the list; the first occurrence of a duplicate URL wins.
                        if (JtlConnector.HasImage(wawi, shop, artikel, artikelBild) && artikelBild.Url.HasContent() && artikelBild.Url.Length <= 512 && Images.All(image => !image.Url.Equals(artikelBild.Url)))
                        {
                            Images.Add(new Image
                            {
                                Caption = $"{artikelBild.Beschreibung ?? ""} ({DateTime.Now.ToString("yy-mm-dd.MM.yyyy hh:mm:ss")})",
                                Url = artikelBild.Url
                            });
                            imageCounter++;
                            if (imageCounter >= UploadRequest.MAXIMUMIMAGECOUNT)
                                break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, shop);
            }

            // Attributes are added after the images; when the article has no attributes and no
            // features, Attributes stays null until the condition block below creates the list.
            AddAttributes(artikel, shop);

            if (artikel.Condition != Condition.neu)
            {
                try
                {
                    if (Attributes == null)
                        Attributes = new List<Attribute>();

                    var zustand = new Attribute
                    {
                        Code = "strict_B-Ware",
                        Name = "Zustand",
                        Value = artikel.Condition == Condition.demoWare ? "Demoware" : artikel.Condition == Condition.verpackungschaden ? "Verpackungsschäden" :
                            artikel.Condition == Condition.überholt ? "Refurbished" : "B-Ware"
                    };
                    Attributes.Add(zustand);
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, shop);
                }
            }
        }

        /// <summary>
        /// Merges article attributes and then article features into Attributes, skipping any entry
        /// whose title or value is empty or whose name is already in the list; each entry has its
        /// own try block, so one bad entry is logged and the loop continues.
        /// </summary>
        private void AddAttributes(Artikel artikel, UShop shop)
        {
            try
            {
                foreach (var artikelAttribut in artikel.ArtikelAttribute)
                {
                    try
                    {
                        if (Attributes == null)
                            Attributes = new List<Attribute>();

                        if (artikelAttribut.Titel.HasContent() && artikelAttribut.Wert.HasContent())
                        {
                            Attribute attribute;

                            // The title is compared case-insensitively but the value exactly:
                            // "ENERGIEKLASSE" with "A++" maps to the strict energy class
                            // attribute, while "a++" falls through to a generic attribute coded
                            // with the attribute's ShopId.
                            if (artikelAttribut.Titel.ToLower().Equals("Energieklasse".ToLower()) &&
                                (artikelAttribut.Wert.Equals("A+++") || artikelAttribut.Wert.Equals("A++") || artikelAttribut.Wert.Equals("A+") || artikelAttribut.Wert.Equals("A") ||
                                 artikelAttribut.Wert.Equals("B") || artikelAttribut.Wert.Equals("C") || artikelAttribut.Wert.Equals("D") || artikelAttribut.Wert.Equals("E") ||
                                 artikelAttribut.Wert.Equals("F") || artikelAttribut.Wert.Equals("G")))
                            {
                                attribute = new Attribute
                                {
                                    Code = "strict_Energieklasse",
                                    Name = "Energieklasse",
                                    Value = artikelAttribut.Wert
                                };
                            }
                            else if (artikelAttribut.Titel.ToLower().Equals("Produktgruppe".ToLower()) &&
                                     (artikelAttribut.Wert.Equals("1") || artikelAttribut.Wert.Equals("2") || artikelAttribut.Wert.Equals("3") || artikelAttribut.Wert.Equals("4") ||
                                      artikelAttribut.Wert.Equals("5") || artikelAttribut.Wert.Equals("6") || artikelAttribut.Wert.Equals("7") || artikelAttribut.Wert.Equals("8") ||
                                      artikelAttribut.Wert.Equals("9") || artikelAttribut.Wert.Equals("10") || artikelAttribut.Wert.Equals("11") || artikelAttribut.Wert.Equals("12") ||
                                      artikelAttribut.Wert.Equals("13") || artikelAttribut.Wert.Equals("14") || artikelAttribut.Wert.Equals("15") || artikelAttribut.Wert.Equals("16") ||
                                      artikelAttribut.Wert.Equals("17") || artikelAttribut.Wert.Equals("18")))
                            {
                                attribute = new Attribute
                                {
                                    Code = "strict_Produktgruppe",
                                    Name = "Produktgruppe",
                                    Value = artikelAttribut.Wert
                                };
                            }
                            else
                            {
                                attribute = new Attribute
                                {
                                    Code = artikelAttribut.ShopId,
                                    Name = artikelAttribut.Titel,
                                    Value = artikelAttribut.Wert
                                };
                            }

                            // Name comparison is case-sensitive, and an earlier entry wins,
                            // including one added before this call.
                            if (attribute != null && Attributes.All(attributes => !attributes.Name.Equals(attribute.Name)))
                                Attributes.Add(attribute);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception, shop);
                    }
                }

                // Features are processed after attributes, so a feature with the same title as an
                // attribute is dropped.
                foreach (var artikelMerkmal in artikel.ArtikelMerkmale)
                {
                    try
                    {
                        if (Attributes == null)
                            Attributes = new List<Attribute>();

                        if (artikelMerkmal.Titel.HasContent() && artikelMerkmal.Wert.HasContent())
                        {
                            var attribute = new Attribute
                            {
                                Code = artikelMerkmal.ShopId,
                                Name = artikelMerkmal.Titel,
                                Value = artikelMerkmal.Wert
                            };

                            if (Attributes.All(attributes => !attributes.Name.Equals(attribute.Name)))
                                Attributes.Add(attribute);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception, shop);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, shop);
            }
        }
    }

    /// <summary>
    /// Groups variants; UseAsFixedProduct is not set anywhere in this code, so it serializes as
    /// false.
    /// </summary>
    [XmlType(TypeName = "variantGroupInfo")]
    public class VariantGroupInfo
    {
        [XmlAttribute(AttributeName = "code")]
        public string Code { get; set; }

        [XmlAttribute(AttributeName = "useAsFixedProduct")]
        public bool UseAsFixedProduct { get; set; }
    }

    [XmlType(TypeName = "image")]
    public class Image
    {
        [XmlElement(ElementName = "url")]
        public string Url { get; set; }

        [XmlElement(ElementName = "caption")]
        public string Caption { get; set; }
    }

    [XmlType(TypeName = "attribute")]
    public class Attribute
    {
        [XmlAttribute(AttributeName = "code")]
        public string Code { get; set; }

        [XmlAttribute(AttributeName = "variant")]
        public bool Variant { get; set; }

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Price and stock offer for one product, mapped from an Artikel.
    /// </summary>
    [XmlType(TypeName = "productOffer")]
    public class ProductOffer
    {
        [XmlElement(ElementName = "productId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string ProductId { get; set; }

        /// <summary>
        /// The numeric price is excluded from XML, and PriceFormatted below is what gets
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public double Price { get; set; }

        [XmlElement(ElementName = "price")]
        public string PriceFormatted
        {
            // Invariant culture with two decimals, so 12.5 is written as "12.50" and never "12,50"
            // on German systems.
            get => string.Format(CultureInfo.InvariantCulture, "{0:0.00}", Price);
            // 0.00 is passed as the fallback value for the price when the text cannot be parsed.
            set => Price = TextUtils.CatchParseErrors(value, v => double.Parse(v, CultureInfo.InvariantCulture), 0.00);
        }

        [XmlElement(ElementName = "unitprice")]
        public UnitPrice UnitPrice { get; set; }

        [XmlElement(ElementName = "taxGroup")]
        public string TaxGroup { get; set; }

        [XmlElement(ElementName = "availability")]
        public long Availability { get; set; }

        [XmlElement(ElementName = "startDate")]
        public string StartDateFormatted
        {
            // A null StartDate makes the getter return null, and XmlSerializer then omits the
            // startDate element.
            get => StartDate.HasValue ? $"{StartDate:yyyy-MM-ddTHH:mm:ss}" : null;
            set => StartDate = TextUtils.ParseDate(value, "yyyy-MM-ddTHH:mm:ss");
        }

        [XmlIgnore]
        public DateTime? StartDate { get; set; }

        [XmlElement(ElementName = "endDate")]
        public string EndDateFormatted
        {
            get => EndDate.HasValue ? $"{EndDate:yyyy-MM-ddTHH:mm:ss}" : null;
            set => EndDate = TextUtils.ParseDate(value, "yyyy-MM-ddTHH:mm:ss");
        }

        [XmlIgnore]
        public DateTime? EndDate { get; set; }

        [XmlElement(ElementName = "deliverytime")]
        public int Deliverytime { get; set; }

        [XmlElement(ElementName = "deliveryCost")]
        public Price DeliveryCost { get; set; }

        [XmlElement(ElementName = "fixedCost")]
        public bool FixedCost { get; set; }

        [XmlElement(ElementName = "dispatchType")]
        public string DispatchType { get; set; }

        public ProductOffer() { }

        public ProductOffer(Artikel artikel, Dictionary<long, string> versandKlassenMapping)
        {
            ProductId = artikel.ShopId;
            // UnitPrice is derived from this converted price, so Price must be assigned before
            // UnitPrice.Create is called.
            Price = (double) artikel.FinalPreis;
            UnitPrice = UnitPrice.Create(artikel.Grundpreis, Price);
            TaxGroup = MapSteuer(artikel.MwSt);
            // Stock is floored and negative values are clamped to zero: 3.7 gives 3, and -2.5
            // floors to -3, which becomes 0.
            Availability = (long) Math.Floor(artikel.Lagerbestand) < 0 ? 0 : (long) Math.Floor(artikel.Lagerbestand);
            var lieferzeit = artikel.Lieferzeit;
            // The delivery time is capped at 29 before GreaterZero is applied, so 45 becomes 29
            // and 10 stays 10.
            Deliverytime = MathUtils.GreaterZero(lieferzeit <= 29 ? lieferzeit : 29);
            // A null mapping is replaced by an empty dictionary so that the lookup below works on
            // a non-null object.
            versandKlassenMapping = versandKlassenMapping ?? new Dictionary<long, string>();
            // Two-step lookup: the article's shipping class id goes through the caller's mapping
            // to a key, and that key goes through the connector's dictionary to the dispatch type.
            var versandklasse = MeinPaketConnector.VersandklassenDic.Get(versandKlassenMapping.Get(artikel.VersandKlasse));
            // "PAKET" and a missing mapping both leave DispatchType null, so no dispatchType
            // element is written.
            if (versandklasse != null && !versandklasse.Equals("PAKET"))
                DispatchType = versandklasse;
        }

        /// <summary>
        /// NoMwSt gives "Free", MwSt7 gives "Reduced", and every other tax rate gives "Standard".
        /// </summary>
        private static string MapSteuer(Steuer steuer)
        {
            if (steuer == Steuer.NoMwSt)
                return "Free";
            if (steuer == Steuer.MwSt7)
                return "Reduced";
            return "Standard";
        }

        /// <summary>
        /// Only the id, availability as Menge and delivery time are copied back; price, tax, dates
        /// and dispatch type are not carried into the new Artikel.
        /// </summary>
        public Artikel ToArtikel()
        {
            var artikel = new Artikel();
            artikel.ShopId = ProductId;
            artikel.Menge = Availability;
            artikel.Lieferzeit = Deliverytime;

            return artikel;
        }
    }
}
