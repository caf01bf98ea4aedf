/*
 * Implements one configurable article rule: a byte code chosen through Type selects which check
 * runs, and setting Type replaces the rule's options with that kind's defaults. When the rule is
 * active, Apply tests a single Artikel against the selected check. On a match it copies the rule's
 * Value into artikel.MultiAktiv.ValueFilter and, when that value is false, records a German
 * InactiveReason; a non-match leaves the article as it was, so rules applied one after another
 * combine, with the last matching rule deciding. The shop rules instead set the flag whenever the
 * article has a shop list. The price-adaptation rule ignores Value and rewrites prices through
 * PreisanpassungUndGlätten, which keeps first-seen prices in Original* fields so later runs can
 * start from them. Conversion failures inside the guarded checks are caught and written to
 * Log.Verbose, so that check then has no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Exchange
{
    /// <summary>
    /// An article rule built on Filter: the byte stored in Type chooses the check, the options hold
    /// its parameters, and the inherited Value and IsActive decide what a match writes and whether
    /// anything runs.
    /// </summary>
    public class FilterArtikel : Filter
    {
        /// <summary>
        /// Type codes for the twenty rule kinds, 0 through 19. The constructor registers a display
        /// name for each, and both the Type setter and Apply switch on them, so a new code gets its
        /// name, default options and check only from cases added in those three places.
        /// </summary>
        public const byte AllArticle = 0;
        public const byte Manufacturer = 1;
        public const byte Customer = 2;
        public const byte Price = 3;
        public const byte PriceAdaptation = 4;
        public const byte WawiShop = 5;
        public const byte Stock = 6;
        public const byte PreisDifferenz = 7;
        public const byte Dropshipping = 8;
        public const byte Pictures = 9;
        public const byte VariantenVakos = 10;
        public const byte DynamischerText = 11;
        public const byte Lieferstatus = 12;
        public const byte Lager = 13;
        public const byte WawiShopInvert = 14;
        public const byte Versandklasse = 15;
        public const byte Artikelgewicht = 16;
        public const byte Versandgewicht = 17;
        public const byte Zustand = 18;
        public const byte EanNichtVorhanden = 19;

        /// <summary>
        /// Sealed override, so assigning a code always resets the options. The getter passes
        /// through to the base value; the setter stores the code, empties the options and adds the
        /// default keys for that kind. Because of this reset, set Type before writing any option
        /// values: assigning Type afterwards, even to the same code, discards them.
        /// </summary>
        public sealed override byte Type
        {
            get
            {              
                return base.Type;
            }            
            set
            {
                // Stored before the switch because the switch reads Type, which returns the base
                // value just written.
                base.Type = value;
                // Drops every option of the previous kind, so keys never carry over between types.
                // For example, switching from Price to Stock leaves OverUnder set to Under and
                // removes the Price key.
                options.Clear();

                switch (Type)
                {
                    case Manufacturer:
                        options.Add("Manufacturer", 0);
                        break;
                    // Price defaults to Over with a limit of 0, so a freshly typed rule matches
                    // any article whose price is above zero when Apply runs.
                    case Price:
                        options.Add("OverUnder", "Over");
                        options.Add("Price", 0);
                        break;
                    case Customer:
                        options.Add("Customer", 0);
                        break;
                    // Every price-adaptation default is zero, with smoothing off. With these
                    // values PreisanpassungUndGlätten(Artikel) records OriginalPreis and returns
                    // without changing Preis, so the rule has no effect until a charge, a
                    // percentage or smoothing is configured.
                    case PriceAdaptation:
                        options.Add("ExtraCharge", 0);
                        options.Add("ExtraPercentage", 0);
                        options.Add("Sequence", 0);
                        options.Add("Round", 0);
                        options.Add("Smooth", 0);
                        options.Add("SmoothEnabled", false);
                        break;
                    case WawiShop:
                        options.Add("WawiShop", 0);
                        break;
                    // Uses the same WawiShop key as the WawiShop kind, so the two differ only in
                    // how Apply treats a match.
                    case WawiShopInvert:
                        options.Add("WawiShop", 0);
                        break;
                    // Stock is the only over/under kind whose default direction is Under. With a
                    // limit of 0 it matches articles with a negative stock.
                    case Stock:
                        options.Add("OverUnder", "Under");
                        options.Add("Stock", 0);
                        break;
                    case PreisDifferenz:
                        options.Add("OverUnder", "Over");
                        options.Add("Delta", 0);
                        break;
                    case Pictures:
                        options.Add("OverUnder", "Over");
                        options.Add("Count", 0);
                        break;
                    case VariantenVakos:
                        options.Add("OverUnder", "Over");
                        options.Add("Count", 0);
                        break;
                    // Defaults to the category-tree search. Apply lowercases the Property value,
                    // so Kategoriebaum selects the kategoriebaum branch.
                    case DynamischerText:
                        options.Add("Property", "Kategoriebaum");
                        options.Add("Text", string.Empty);
                        break;
                    case Lieferstatus:
                        options.Add("Delivery", 0);
                        break;
                    case Lager:
                        options.Add("Lager", 0);
                        break;
                    case Versandklasse:
                        options.Add("ShippingClass", 0);
                        break;
                    // Weights are seeded as double rather than int; Apply converts them with
                    // Convert.ToSingle before comparing.
                    case Artikelgewicht:
                        options.Add("OverUnder", "Over");
                        options.Add("Artikelgewicht", (double)0);
                        break;
                    case Versandgewicht:
                        options.Add("OverUnder", "Over");
                        options.Add("Versandgewicht", (double)0);
                        break;
                    case Zustand:
                        options.Add("Condition", 0);
                        break;
                    // AllArticle, Dropshipping and EanNichtVorhanden take no parameters, so they
                    // fall through here and keep an empty option set.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Registers a display name for each of the twenty codes, then sets Type to AllArticle
        /// through the overridden setter, which empties the options. Several names are English
        /// while the constant is German; for example, Lieferstatus is registered as Delivery,
        /// Versandklasse as ShippingClass and Zustand as Condition.
        /// </summary>
        public FilterArtikel()
        {
            filterNames.Add(AllArticle, "AllArticle");
            filterNames.Add(Manufacturer, "Manufacturer");
            filterNames.Add(Customer, "Customer");
            filterNames.Add(Price, "Price");
            filterNames.Add(PriceAdaptation, "PiceAdaptation");
            filterNames.Add(PreisDifferenz, "PreisDifferenz");
            filterNames.Add(Dropshipping, "Dropshipping");
            filterNames.Add(WawiShop, "WawiShop");
            filterNames.Add(WawiShopInvert, "WawiShopInvert");
            filterNames.Add(Stock, "Stock");
            filterNames.Add(Pictures, "Pictures");
            filterNames.Add(VariantenVakos, "VariantenVakos");
            filterNames.Add(DynamischerText, "DynamischerText");
            filterNames.Add(Lieferstatus, "Delivery");
            filterNames.Add(Lager, "Lager");
            filterNames.Add(Versandklasse, "ShippingClass");
            filterNames.Add(Artikelgewicht, "Artikelgewicht");
            filterNames.Add(Versandgewicht, "Versandgewicht");
            filterNames.Add(Zustand, "Condition");
            filterNames.Add(EanNichtVorhanden, "EanNichtVorhanden");

            //Standard
            Type = AllArticle;
        }

        /// <summary>
        /// Evaluates this rule for one article and writes the outcome into the article itself;
        /// nothing is returned. In the common pattern, ValueFilter takes Value when the kind's
        /// condition holds, and InactiveReason is set only when Value is false. A matching rule
        /// with Value true therefore re-enables the flag without clearing a reason written earlier.
        /// A failed condition writes nothing, so a previously applied rule's result stands.
        /// </summary>
        public override void Apply(Artikel artikel)
        {
            // An inactive rule returns without touching the article, and this includes the
            // price-adaptation kind.
            if (IsActive)
            {
                switch(Type)
                {
                    // Matches unconditionally, so this kind sets the flag of every article it is
                    // applied to to Value.
                    case AllArticle:
                        artikel.MultiAktiv.ValueFilter = Value;
                        if (!Value)
                        {
                            artikel.InactiveReason = "Artikelregel: Alle Artikel";
                        }                        
                        break;
                    // Compares the configured manufacturer id with the article's
                    // Hersteller.WawiId. An article without a manufacturer is left as it is.
                    case Manufacturer:
                        if (artikel.Hersteller != null)
                        {
                            try
                            {
                                // Convert.ToInt64 accepts the seeded int 0 as well as numeric
                                // strings. A value it cannot convert throws into the catch below,
                                // and the rule then has no effect on this article.
                                long herstellerId = Convert.ToInt64(Options["Manufacturer"]);
                                if (herstellerId == artikel.Hersteller.WawiId)
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Hersteller";
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                // The failure is only logged at verbose level and not rethrown, so
                                // Apply returns normally.
                                Log.Verbose(ex);
                            }
                        }
                        break;
                    // Looks for a customer group whose WawiId equals id. A null group list leaves
                    // the article unchanged.
                    case Customer:
                        if (artikel.KundenGruppen != null)
                        {
                            foreach(Kundengruppe kt in artikel.KundenGruppen)
                            {
                                if (kt.WawiId == id)
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Kundengruppe";
                                    }
                                    // Stops at the first matching group, because further matches
                                    // would write the same values.
                                    break;
                                }
                            }
                        }
                        break;
                    // Works as an allow-list and ignores Value. Whenever the article has a shop
                    // list, it is first deactivated with the reason Webshop and re-enabled only if
                    // one of its shops has the configured id. This overwrites whatever earlier
                    // rules wrote to ValueFilter. An article with a null Shops list is left
                    // untouched.
                    case WawiShop:
                        if (artikel.Shops != null)
                        {
                            try
                            {
                                // Set before the id conversion, so if Options["WawiShop"] cannot
                                // be converted, the article stays deactivated with the Webshop
                                // reason.
                                artikel.MultiAktiv.ValueFilter = false;
                                artikel.InactiveReason = "Artikelregel: Webshop";
                                long shopId = Convert.ToInt64(Options["WawiShop"]);
                                foreach (WawiShop shop in artikel.Shops)
                                {
                                    if (shop.WawiId == shopId)
                                    {
                                        // On a match the reason is cleared too, which also removes
                                        // a reason written by an earlier rule.
                                        artikel.MultiAktiv.ValueFilter = true;
                                        artikel.InactiveReason = string.Empty;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(ex);
                            }
                        }
                        break;
                    // The inverse of WawiShop, again ignoring Value: the article is enabled first
                    // and deactivated with the reason Webshop only if one of its shops has the
                    // configured id. A null Shops list is skipped.
                    case WawiShopInvert:
                        if (artikel.Shops != null)
                        {
                            try
                            {
                                // Set ahead of the conversion, so a bad shop id leaves the article
                                // enabled. An article disabled by an earlier rule is also
                                // re-enabled here when its shops don't include the id.
                                artikel.MultiAktiv.ValueFilter = true;
                                long shopId = Convert.ToInt64(Options["WawiShop"]);
                                foreach (WawiShop shop in artikel.Shops)
                                {
                                    if (shop.WawiId == shopId)
                                    {
                                        artikel.MultiAktiv.ValueFilter = false;
                                        artikel.InactiveReason = "Artikelregel: Webshop";
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(ex);
                            }
                        }
                        break;
                    // Compares the article price with the Price option in the direction named by
                    // OverUnder, matched case-insensitively through ToLower. A direction other
                    // than over or under matches nothing.
                    case Price:
                        try
                        {
                            // Over is strict: with a limit of 10, a price of 10.00 does not match
                            // while 10.01 does. The Under branch below is strict as well.
                            if (Options["OverUnder"].ToString().ToLower() == "over")
                            {
                                if (artikel.Preis > Convert.ToDecimal(Options["Price"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Preis über";
                                    }
                                }
                            }
                            else if (Options["OverUnder"].ToString().ToLower() == "under")
                            {
                                if (artikel.Preis < Convert.ToDecimal(Options["Price"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Preis unter";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Rewrites prices instead of toggling the flag; this branch never reads Value.
                    case PriceAdaptation:            
                        // Skipped once PreisBerechnet is true, which the adaptation sets after
                        // finishing its main price steps, so a successfully adapted article is not
                        // adapted again by this rule. Articles carrying a buchpreisbindung
                        // function attribute are left alone unless its value is nein, compared
                        // after ToLower. A missing attribute map or key counts as no price
                        // binding.
                        if (!artikel.PreisBerechnet &&
                            (artikel.FunktionsAttribute == null ||
                            !artikel.FunktionsAttribute.ContainsKey("buchpreisbindung") ||
                            artikel.FunktionsAttribute["buchpreisbindung"].ToLower().Equals("nein")))
                        {
                            // Set before the adaptation runs, so it stays set even when the
                            // adaptation returns early or logs a failure.
                            artikel.IsGlättung = true;
                            PreisanpassungUndGlätten(artikel);
                        }
                        break;
                    // Uses the same over/under scheme as Price, applied to Lagerbestand. Both
                    // directions are strict, so a stock equal to the limit never matches.
                    case Stock:
                        try
                        {
                            if (Options["OverUnder"].ToString().ToLower() == "over")
                            {
                                if (artikel.Lagerbestand > Convert.ToDecimal(Options["Stock"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Bestand über";
                                    }
                                }
                            }
                            else if (Options["OverUnder"].ToString().ToLower() == "under")
                            {
                                if (artikel.Lagerbestand < Convert.ToDecimal(Options["Stock"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Bestand unter";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Matches articles that have a dropshipping supplier; no options are read.
                    case Dropshipping:
                        if (artikel.HatDropshippingLieferant)
                        {
                            artikel.MultiAktiv.ValueFilter = Value;
                            if (!Value)
                            {
                                artikel.InactiveReason = "Artikelregel: Dropshipping";
                            }
                        }                        
                        break;
                    // Compares the selling price with a threshold derived from the net purchase
                    // price EkNetto and the Delta percentage.
                    case PreisDifferenz:
                        // Articles without a positive EkNetto are skipped, so the threshold is
                        // never built from a zero or negative cost.
                        if (artikel.EkNetto > 0)
                        {
                            try
                            {
                                if (Options["OverUnder"].ToString().ToLower() == "over")
                                {
                                    // The selling price is whatever MathUtils.MinGreaterZero
                                    // returns for Preis and PreisReduziert, and the threshold is
                                    // EkNetto × (1 + Delta/100). For example, EkNetto 20 and Delta
                                    // 50 give 20 + 20 × 0.5 = 30, so Over matches a price of 30 or
                                    // more (inclusive, unlike Price) and Under matches below 30.
                                    if (MathUtils.MinGreaterZero(artikel.Preis, artikel.PreisReduziert) >= artikel.EkNetto + artikel.EkNetto * (Convert.ToDecimal(Options["Delta"]) / 100))
                                    {
                                        artikel.MultiAktiv.ValueFilter = Value;
                                        if (!Value)
                                        {
                                            artikel.InactiveReason = "Artikelregel: PreisDifferenz über";
                                        }
                                    }
                                }
                                else if (Options["OverUnder"].ToString().ToLower() == "under")
                                {
                                    // Under is the exact complement of Over here, so for a given
                                    // Delta every article with a positive EkNetto satisfies one of
                                    // the two directions.
                                    if (MathUtils.MinGreaterZero(artikel.Preis, artikel.PreisReduziert) < artikel.EkNetto + artikel.EkNetto * (Convert.ToDecimal(Options["Delta"]) / 100))
                                    {
                                        artikel.MultiAktiv.ValueFilter = Value;
                                        if (!Value)
                                        {
                                            artikel.InactiveReason = "Artikelregel: PreisDifferenz unter";
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(ex);
                            }
                        }
                        break;
                    // Compares the ArtikelBilder count with the Count option. An article whose
                    // picture list is null matches neither direction.
                    case Pictures:
                        try
                        {
                            if (Options["OverUnder"].ToString().ToLower() == "over")
                            {
                                // Over is inclusive here: with Count 3, three pictures match Over
                                // and two match Under. A Count of 0 makes Over match any article
                                // that has a picture list, even an empty one.
                                if (artikel.ArtikelBilder != null && artikel.ArtikelBilder.Count >= Convert.ToInt32(Options["Count"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Anzahl Bilder über";
                                    }
                                }
                            }
                            else if (Options["OverUnder"].ToString().ToLower() == "under")
                            {
                                if (artikel.ArtikelBilder != null && artikel.ArtikelBilder.Count < Convert.ToInt32(Options["Count"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Anzahl Bilder unter";
                                    }
                                }
                            }                                                    
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Uses the same scheme as Pictures (inclusive Over, strict Under), applied to
                    // the VakoArtikel count.
                    case VariantenVakos:
                        // Articles with IsVako set are skipped and left unchanged.
                        if (!artikel.IsVako)
                        {
                            try
                            {
                                if (Options["OverUnder"].ToString().ToLower() == "over")
                                {
                                    if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count >= Convert.ToInt32(Options["Count"]))
                                    {
                                        artikel.MultiAktiv.ValueFilter = Value;
                                        if (!Value)
                                        {
                                            artikel.InactiveReason = "Artikelregel: Anzahl Varianten/Vakos über";
                                        }
                                    }
                                }
                                else if (Options["OverUnder"].ToString().ToLower() == "under")
                                {
                                    if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count < Convert.ToInt32(Options["Count"]))
                                    {
                                        artikel.MultiAktiv.ValueFilter = Value;
                                        if (!Value)
                                        {
                                            artikel.InactiveReason = "Artikelregel: Anzahl Varianten/Vakos unter";
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(ex);
                            }
                        }
                        break;
                    // Picks the article field by the lowercased Property option and tests whether
                    // it contains the Text option. An unrecognised property name matches nothing.
                    // Only the steuersatz branch is wrapped in try/catch.
                    case DynamischerText:
                        if (Options["Property"].ToString().ToLower().Equals("name"))
                        {
                            // string.Contains compares ordinally, so the search is case-sensitive:
                            // a Text of abc does not match a name containing ABC. A null field
                            // never matches.
                            if (artikel.Name != null && artikel.Name.Contains(Options["Text"].ToString()))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Text -> Name";
                                }
                            }
                        }
                        else if (Options["Property"].ToString().ToLower().Equals("steuersatz"))
                        {
                            try
                            {
                                // Here Text is read as a number: it is converted with
                                // Convert.ToDecimal using the current culture, passed to
                                // Steuer.GetSteuer, and the result is compared with artikel.MwSt
                                // using ==. A text that does not convert is logged, and the rule
                                // does nothing for this article.
                                if(artikel.MwSt != null && artikel.MwSt == Steuer.GetSteuer(Convert.ToDecimal(Options["Text"])))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Text -> Steuersatz";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(ex);
                            }
                        }
                        else if (Options["Property"].ToString().ToLower().Equals("artnr"))
                        {
                            if (artikel.ArtikelNummer != null && artikel.ArtikelNummer.Contains(Options["Text"].ToString()))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Text -> Artikelnummer";
                                }
                            }
                        }
                        else if (Options["Property"].ToString().ToLower().Equals("ean"))
                        {
                            if (artikel.Ean != null && artikel.Ean.Contains(Options["Text"].ToString()))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Text -> EAN";
                                }
                            }
                        }
                        else if (Options["Property"].ToString().ToLower().Equals("mpn"))
                        {
                            if (artikel.Mpn != null && artikel.Mpn.Contains(Options["Text"].ToString()))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Text -> MPN";
                                }
                            }
                        }
                        else if (Options["Property"].ToString().ToLower().Equals("isbn"))
                        {
                            if (artikel.Isbn != null && artikel.Isbn.Contains(Options["Text"].ToString()))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Text -> ISBN";
                                }
                            }
                        }
                        else if (Options["Property"].ToString().ToLower().Equals("kategoriebaum"))
                        {
                            if (artikel.Kategorien != null)
                            {
                                foreach (Kategorie k in artikel.Kategorien)
                                {
                                    // Tests each category's Struktur() text and stops at the first
                                    // one that contains Text. A null category list leaves the
                                    // article unchanged.
                                    if (k.Struktur().Contains(Options["Text"].ToString()))
                                    {
                                        artikel.MultiAktiv.ValueFilter = Value;
                                        if (!Value)
                                        {
                                            artikel.InactiveReason = "Artikelregel: Text -> Kategoriebaum";
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    // Matches when the delivery status equals the Delivery option's text exactly,
                    // case included. The seeded value 0 is compared as the text "0".
                    case Lieferstatus:
                        // A null status, or one that TextUtils.HasContent rejects, never matches.
                        if (artikel.Lieferstatus != null && TextUtils.HasContent(artikel.Lieferstatus, false) && artikel.Lieferstatus.Equals(Options["Delivery"].ToString()))
                        {
                            artikel.MultiAktiv.ValueFilter = Value;
                            if (!Value)
                            {
                                artikel.InactiveReason = "Artikelregel: Lieferstatus";
                            }
                        }
                        break;
                    // Matches when the article's Lager collection contains the Lager option
                    // converted to int. A null collection is skipped, and an option that won't
                    // convert is logged.
                    case Lager:
                        try
                        {
                            if (artikel.Lager != null && artikel.Lager.Contains(Convert.ToInt32(Options["Lager"])))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Lager";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Both the article's VersandKlasse and the option must pass
                    // TextUtils.HasContent before any comparison is made.
                    case Versandklasse:
                        if (TextUtils.HasContent(artikel.VersandKlasse) && TextUtils.HasContent(Options["ShippingClass"].ToString(), false))
                        {
                            try
                            {
                                // The option is converted through its string form to int, so the
                                // seeded int 0 becomes "0" and then 0.
                                if (artikel.VersandKlasse == Convert.ToInt32(Options["ShippingClass"].ToString()))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Versandklasse";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose(ex);
                            }
                        }
                        break;
                    // Converts the option to float with Convert.ToSingle and compares it with
                    // ArtikelGewicht. Over is inclusive, so a weight equal to the limit matches;
                    // Under is strict.
                    case Artikelgewicht:
                        try
                        {
                            if (Options["OverUnder"].ToString().ToLower() == "over")
                            {
                                if (artikel.ArtikelGewicht >= Convert.ToSingle(Options["Artikelgewicht"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Artikelgewicht über";
                                    }
                                }
                            }
                            else if (Options["OverUnder"].ToString().ToLower() == "under")
                            {
                                if (artikel.ArtikelGewicht < Convert.ToSingle(Options["Artikelgewicht"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Artikelgewicht unter";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Uses the same scheme as Artikelgewicht (inclusive Over, strict Under),
                    // applied to VersandGewicht.
                    case Versandgewicht:
                        try
                        {
                            if (Options["OverUnder"].ToString().ToLower() == "over")
                            {
                                if (artikel.VersandGewicht >= Convert.ToSingle(Options["Versandgewicht"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Versandgewicht über";
                                    }
                                }
                            }
                            else if (Options["OverUnder"].ToString().ToLower() == "under")
                            {
                                if (artikel.VersandGewicht < Convert.ToSingle(Options["Versandgewicht"]))
                                {
                                    artikel.MultiAktiv.ValueFilter = Value;
                                    if (!Value)
                                    {
                                        artikel.InactiveReason = "Artikelregel: Versandgewicht unter";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Compares the Condition option, converted to long, with the article's
                    // Condition cast to int. The seeded 0 matches articles whose Condition has the
                    // underlying value 0.
                    case Zustand:
                        try
                        {
                            if (Convert.ToInt64(Options["Condition"]) == ((int)artikel.Condition))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Zustand";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Matches articles whose Ean is rejected by TextUtils.HasContent; no options
                    // are read.
                    case EanNichtVorhanden:
                        try
                        {
                            if (!TextUtils.HasContent(artikel.Ean, false))
                            {
                                artikel.MultiAktiv.ValueFilter = Value;
                                if (!Value)
                                {
                                    artikel.InactiveReason = "Artikelregel: Ean nicht vorhanden";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                        break;
                    // Unknown codes leave the article unchanged.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Computes an adapted price for a bare value using this rule's options, without touching
        /// any article. It passes the same argument set that the Artikel overload uses.
        /// </summary>
        public decimal PreisanpassungUndGlätten(decimal preis)
        {
            // Translates the options into Preisanpassung.berechnen arguments, with ?? fallbacks so
            // a null option value gets a default. ExtraCharge and ExtraPercentage become doubles.
            // A Sequence of 0 becomes "fix,prozent" and anything else "prozent,fix". SmoothEnabled
            // becomes a bool. Smooth codes "0", "1", "2", "3" and "4" become 0, 50, 99, 49 and 95,
            // and any other code 45. Round "0" becomes "commercial", "1" becomes "aufrunden" and
            // anything else "abrunden". With the setter's defaults, the arguments are 0, 0,
            // "fix,prozent", false, 0 and "commercial".
            return Preisanpassung.berechnen(Convert.ToDouble(preis),
                                            Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                            Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                            (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                            Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                            (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                            (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden"));
        }

        /// <summary>
        /// Adapts the article's prices in place and returns the same article: the main price, the
        /// reduced price when positive, the tier prices, and then the variants' prices. The first
        /// call saves the pre-adaptation values in the Original* fields. With useOriginal true (the
        /// default), the main article's prices are recomputed from those saved values, so repeated
        /// calls don't compound; useOriginal false builds on the current prices instead. Variant
        /// prices are computed from their originals whatever useOriginal says.
        /// </summary>
        public Artikel PreisanpassungUndGlätten(Artikel artikel, bool useOriginal = true)
        {         
            try
            {
                // Saved only while null, so OriginalPreis keeps the price from before the first
                // adaptation across later calls.
                if (artikel.OriginalPreis == null)
                {
                    artikel.OriginalPreis = artikel.Preis;
                }

                // With no charge, no percentage and smoothing off, there is nothing to compute.
                // The method returns here, before the reduced price, the tier prices,
                // PreisBerechnet and the variants are visited.
                if (MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"), 0.0) &&
                    MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"), 0.0) &&
                    !Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"))
                {
                    return artikel;
                }

                // With useOriginal true, a saved original of 100 stays the input on every call, so
                // a second call produces the same price instead of adapting an already adapted
                // one.
                artikel.Preis = Preisanpassung.berechnen(Convert.ToDouble(useOriginal ? artikel.OriginalPreis : artikel.Preis),
                                                         Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                                         Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                                         (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                                         Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                                         (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                                         (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden"));

                // The reduced price is adapted only when positive; a zero or negative value is
                // left as it is.
                if (artikel.PreisReduziert > 0)
                {
                    if (artikel.OriginalPreisReduziert == null)
                    {
                        artikel.OriginalPreisReduziert = artikel.PreisReduziert;
                    }

                    // Reaching this point with both amounts zero means smoothing alone is on,
                    // because otherwise the check above would have returned. The reduced price is
                    // then reset to its saved original rather than smoothed, and the return skips
                    // the tier prices, PreisBerechnet and the variants.
                    if (MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"), 0.0) &&
                        MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"), 0.0))
                    {
                        artikel.PreisReduziert = Convert.ToDecimal(artikel.OriginalPreisReduziert);
                        return artikel;
                    }

                    // Follows useOriginal like the main price: the input is either the saved
                    // reduced price or the current one.
                    artikel.PreisReduziert = Preisanpassung.berechnen(Convert.ToDouble(useOriginal ? artikel.OriginalPreisReduziert : artikel.PreisReduziert),
                                                                      Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                                                      Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                                                      (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                                                      Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                                                      (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                                                      (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden"));

                }

                //Hauptartikel Staffelpreise glätten
                if (artikel.StaffelPreise != null)
                {
                    // Iterates over an array copy of the tiers, so the loop does not enumerate the
                    // dictionary it writes to.
                    foreach (KeyValuePair<int, decimal> kvp in artikel.StaffelPreise.ToArray())
                    {
                        // The backup dictionary is created lazily, when the first tier is
                        // processed.
                        if (artikel.OriginalStaffelPreise == null)
                        {
                            artikel.OriginalStaffelPreise = new Dictionary<int, decimal>();
                        }

                        // Each tier quantity keeps the first price seen for it. A tier added after
                        // the first call gets its own backup on the next call.
                        if (!artikel.OriginalStaffelPreise.ContainsKey(kvp.Key))
                        {
                            artikel.OriginalStaffelPreise.Add(kvp.Key, kvp.Value);
                        }

                        // With both amounts zero (smoothing alone), the tier is reset to its saved
                        // price and break leaves the loop, so later tiers are not visited in this
                        // call.
                        if (MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"), 0.0) &&
                            MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"), 0.0))
                        {
                            artikel.StaffelPreise[kvp.Key] = Convert.ToDecimal(artikel.OriginalStaffelPreise[kvp.Key]);
                            break;
                        }

                        // Computed from the saved tier price when useOriginal is true, otherwise
                        // from the current tier price, using the same option translation as the
                        // main price.
                        artikel.StaffelPreise[kvp.Key] = Convert.ToDecimal(Preisanpassung.berechnen(Convert.ToDouble(useOriginal ? artikel.OriginalStaffelPreise[kvp.Key] : artikel.StaffelPreise[kvp.Key]),
                                                                                                    Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                                                                                    Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                                                                                    (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                                                                                    Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                                                                                    (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                                                                                    (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden")));
                    }
                }

                // Reached only when neither return above fired and no exception occurred. Apply's
                // price-adaptation branch checks this flag so it does not adapt the article twice.
                artikel.PreisBerechnet = true;
            }
            catch (Exception ex)
            {
                // An exception in the main price steps is logged, PreisBerechnet stays unset, and
                // the variant prices below are still processed.
                Log.Verbose(ex);
            }

            //Vako Preise Glätten
            if (artikel.VakoArtikel != null)
            {
                // Runs outside the main try, so variants are adapted even when the main article's
                // calculation failed. Each variant has its own try, so a failing variant is logged
                // and the rest continue.
                foreach(VakoArtikel vako in artikel.VakoArtikel)
                {
                    try
                    {
                        // As for the main article, the first call saves each variant's price as
                        // its original.
                        if (vako.OriginalPreis == null)
                        {
                            vako.OriginalPreis = vako.Preis;
                        }

                        // With both amounts zero, the variant's price is restored from its
                        // original and break ends the whole variant loop, so later variants are
                        // not visited in this call.
                        if (MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"), 0.0) &&
                            MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"), 0.0))
                        {
                            vako.Preis = Convert.ToDecimal(vako.OriginalPreis);
                            break;
                        }

                        // Computed from the saved original, regardless of useOriginal.
                        vako.Preis = Preisanpassung.berechnen(Convert.ToDouble(vako.OriginalPreis),
                                                              Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                                              Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                                              (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                                              Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                                              (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                                              (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden"));

                        // Only a positive reduced variant price is adapted.
                        if (vako.PreisReduziert > 0)
                        {
                            if (vako.OriginalPreisReduziert == null)
                            {
                                vako.OriginalPreisReduziert = vako.PreisReduziert;
                            }

                            // The same zero-amount case as above: the reduced price is restored,
                            // and break again leaves the variant loop, not only this branch.
                            if (MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"), 0.0) &&
                                MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"), 0.0))
                            {
                                vako.PreisReduziert = Convert.ToDecimal(vako.OriginalPreisReduziert);
                                break;
                            }

                            vako.PreisReduziert = Preisanpassung.berechnen(Convert.ToDouble(vako.OriginalPreisReduziert),
                                                                           Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                                                           Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                                                           (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                                                           Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                                                           (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                                                           (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden"));
                        }

                        if (vako.StaffelPreise != null)
                        {
                            // Works on a copy of the variant's tiers, as for the main article, so
                            // the dictionary can be written inside the loop.
                            foreach (KeyValuePair<int, decimal> kvp in vako.StaffelPreise.ToArray())
                            {
                                if (vako.OriginalStaffelPreise == null)
                                {
                                    vako.OriginalStaffelPreise = new Dictionary<int, decimal>();
                                }

                                // Keeps the first-seen price for each tier quantity as its
                                // original.
                                if (!vako.OriginalStaffelPreise.ContainsKey(kvp.Key))
                                {
                                    vako.OriginalStaffelPreise.Add(kvp.Key, kvp.Value);
                                }

                                // In the zero-amount case the tier is restored and break ends only
                                // this tier loop. Processing then continues with the next variant.
                                if (MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"), 0.0) &&
                                    MathUtils.IsApproximatelyEqual(Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"), 0.0))
                                {
                                    vako.StaffelPreise[kvp.Key] = Convert.ToDecimal(vako.OriginalStaffelPreise[kvp.Key]);
                                    break;
                                }

                                // Each tier price starts from its saved original and is converted
                                // to decimal after the computation.
                                vako.StaffelPreise[kvp.Key] = Convert.ToDecimal(Preisanpassung.berechnen(Convert.ToDouble(vako.OriginalStaffelPreise[kvp.Key]),
                                                                                                         Convert.ToDouble(Options["ExtraCharge"] ?? "0.00"),
                                                                                                         Convert.ToDouble(Options["ExtraPercentage"] ?? "0.00"),
                                                                                                         (Convert.ToInt32(Options["Sequence"] ?? "0") == 0 ? "fix,prozent" : "prozent,fix"),
                                                                                                         Convert.ToBoolean(Options["SmoothEnabled"] ?? "False"),
                                                                                                         (Options["Smooth"] ?? "0").ToString().Equals("0") ? 00 : ((Options["Smooth"] ?? "0").ToString().Equals("1") ? 50 : ((Options["Smooth"] ?? "0").ToString().Equals("2") ? 99 : ((Options["Smooth"] ?? "0").ToString().Equals("3") ? 49 : ((Options["Smooth"] ?? "0").ToString().Equals("4") ? 95 : 45)))),
                                                                                                        (Options["Round"] ?? "0").ToString().Equals("0") ? "commercial" : ((Options["Round"] ?? "1").ToString().Equals("1") ? "aufrunden" : "abrunden")));

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one variant is logged, and the loop moves on to the next
                        // variant.
                        Log.Verbose(ex);
                    }
                }
            }

            // Returns the same instance that was passed in, also on the paths that skip or stop
            // the adaptation.
            return artikel;
        }    
    }
}
