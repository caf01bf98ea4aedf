/*
 * Builds or refreshes the exchange-side Artikel model from the wawi rows behind this TArtikel,
 * including its images, categories, links, attributes, parent and variation children, and ends by
 * applying article filters and per-article settings. The public UpdateArtikel runs the private
 * worker with an empty knownArtikel map. When the VAKO_INNER_EBENE feature is on, it then re-reads
 * each existing Vako through UpdateVako. knownArtikel maps wawi IDs to models already built and is
 * handed down through the recursion, so a parent or referenced article is built once and a
 * repeated ID gets the same instance. LoadVakoDetails and LoadVakos load variant data on demand,
 * and LoadVakos passes each finished VakoArtikel to a callback instead of storing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Enums;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    public partial class TArtikel : WawiTable
    {
        /// <summary>
        /// Returns the cached model when this row's Id is already known. Otherwise it creates an
        /// empty Artikel, registers it, and fills it with a full build, with isVako and isParent
        /// both false.
        /// </summary>
        private Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel,
            List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
        {
            if (knownArtikel.ContainsKey(Id))
            {
                Log.Verbose("Returning artikel for {0}", this);

                return knownArtikel[Id];
            }

            Log.Verbose("Creating artikel for {0}", this);
            var artikel = new Artikel();
            // Registration comes before UpdateArtikel, so any nested step that checks knownArtikel
            // for this Id gets this instance, even while it is only partly filled, instead of
            // starting a second build.
            knownArtikel[Id] = artikel;

            UpdateArtikel(wawi, unicorn, shop,
                supportedLanguages, knownArtikel, artikel, supportedFeatures, maxPictures,
                steuerRelevantesLand, false, false);

            return artikel;
        }

        /// <summary>
        /// Refreshes an existing model in place. Each call starts with a new knownArtikel map, so
        /// nothing built by earlier calls is reused.
        /// </summary>
        public void UpdateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            List<Sprache> supportedLanguages, Artikel artikel,
            List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
        {
            UpdateArtikel(wawi, unicorn, shop, supportedLanguages, new Dictionary<long, Artikel>(), artikel, supportedFeatures, maxPictures, steuerRelevantesLand, false, false);
            // This runs only when the feature list is present and contains VAKO_INNER_EBENE. Each
            // Vako already on the model is looked up again by its WawiId and rebuilt. A Vako whose
            // row is no longer found is skipped and keeps its current data.
            if (supportedFeatures != null && supportedFeatures.Contains(Features.VAKO_INNER_EBENE) && artikel.VakoArtikel != null)
            {
                // One map is shared by all Vakos in this loop, so a model built while updating one
                // Vako is reused for the next.
                var knownArtikel = new Dictionary<long, Artikel>();
                foreach (var vako in artikel.VakoArtikel)
                {
                    var detail = wawi.Select<TArtikel>().Where(Columns.ID, vako.WawiId).ExecuteFirst();
                    if (detail == null)
                        continue;
                    // The properties are cleared before UpdateVako runs, so entries from the
                    // previous state are dropped.
                    vako.Eigenschaften.Clear();
                    UpdateVako(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, vako, detail, supportedFeatures, maxPictures, steuerRelevantesLand);
                }
            }
        }

        /// <summary>
        /// Worker behind both entry points. isParent marks a parent build, which skips images,
        /// cross references, the parent and children steps and the variant minimum price. This
        /// keeps a parent build shallow and prevents parent-to-child recursion. isVako is only
        /// passed on to AddBasicProperties.
        /// </summary>
        private void UpdateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, Artikel artikel,
            List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand, bool isVako, bool isParent)
        {
            // Settings are loaded once and reused by the category, image, link, attribute and
            // child steps. The null checks further down allow for a missing result.
            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
            // Filters are read once. The customer-group check uses them early, and every filter is
            // applied to the finished model near the end.
            var filters = UFilterArtikel.Get(unicorn, shop);

            AddBasicProperties(wawi, unicorn, shop, artikel, supportedLanguages, supportedFeatures, maxPictures, filters, steuerRelevantesLand, isVako);
            if (filters != null)
            {
                // Customer groups are loaded only when at least one filter has the Customer type;
                // otherwise that query is skipped.
                if (filters.Any(filter => filter.Type == FilterArtikel.Customer)) // [id: 2] - Kundenart
                {
                    TKundenGruppe.AddKundenGruppen(wawi, artikel);
                }
            }

            TMedienDatei.AddMedienDateien(wawi, unicorn, shop, artikel);
            TKategorie.AddKategorien(wawi, unicorn, artikel, shop, shopSettings);
            // The function attribute keinuvp with the value ja, in any letter case, zeroes the
            // recommended price. The shop-wide NoUvp setting below does the same, so either one is
            // enough.
            if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("keinuvp") && artikel.FunktionsAttribute["keinuvp"].ToLower().Equals("ja"))
            {
                artikel.PreisUvp = decimal.Zero;
            }
            if (shopSettings != null && shopSettings.NoUvp)
            {
                artikel.PreisUvp = decimal.Zero;
            }
            if (!isParent)
            {
                TArtikelbildPlattform.AddImages(unicorn, wawi, shop, artikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
            }

            AddLinks(wawi, artikel, shopSettings);
            if (!isParent)
            {
                AddQuerverweise(wawi, unicorn, shop, supportedLanguages, artikel, knownArtikel);
            }

            TArtikelAttribut.AddAttribute(wawi, unicorn, artikel, supportedLanguages, shopSettings);

            // Merkmale are loaded when no settings exist or when LoadMerkmale is set.
            if (shopSettings == null || shopSettings.LoadMerkmale)
                TArtikelMerkmal.AddMerkmale(wawi, unicorn, shop, artikel);

            if (!isParent)
            {
                // The parent is attached here, before the category pass below that reads
                // artikel.Parent.
                AddMinimumParent(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, maxPictures, steuerRelevantesLand);
            }

            if (artikel.Parent != null)
            {
                // A second category pass runs with the parent model passed along. It only runs
                // once a parent is known.
                TKategorie.AddKategorien(wawi, unicorn, artikel, shop, artikel.Parent, shopSettings);
            }

            if (!isParent)
            {
                // The child step runs before AssumeMinPriceFromVariant, so the minimum-price step
                // sees the variants just attached.
                AddMinimumChildren(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, shopSettings);
            }
            if (!isParent)
            {
                UVariant.AssumeMinPriceFromVariant(artikel);
            }
            artikel.ApplyArtikelBildAttributes();
            TArtikelShop.FindAllJTLShopsForArticle(wawi, artikel);

            // Filters and then per-article settings come last. They act on the complete model, and
            // none of the earlier steps can overwrite their changes.
            foreach (var filter in filters)
            {
                filter.Apply(artikel);
            }
            SettingsConnector.LoadSettings(unicorn, shop, artikel).Apply(artikel);
        }

        /// <summary>
        /// Attaches the parent model with the least work. It takes the parent from knownArtikel
        /// when present. Otherwise it loads the parent row and builds the parent with isParent
        /// true, so the parent does not load its own parent or children in turn. Any exception is
        /// logged as a warning and leaves Parent as it was.
        /// </summary>
        private void AddMinimumParent(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, Artikel artikel,
            List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
        {
            // && binds tighter than ||, so this reads as (Parent set with a positive WawiId) or
            // (VaterArtikel <= 0). Example: Parent null and VaterArtikel 0 returns; Parent null
            // and VaterArtikel 42 continues.
            if (artikel.Parent != null && artikel.Parent.WawiId > 0 || VaterArtikel <= 0)
            {
                return;
            }

            if (knownArtikel.ContainsKey(VaterArtikel))
            {
                artikel.Parent = knownArtikel[VaterArtikel];
                return;
            }

            try
            {
                var detail = wawi.Select<TArtikel>().Where(Columns.ID, VaterArtikel).ExecuteFirst();
                if (detail != null)
                {
                    // The parent model comes from a CreateArtikel overload that takes the loaded
                    // row. It is then filled by that row's own worker as a parent build.
                    var parent = CreateArtikel(wawi, unicorn, shop,
                        detail, supportedLanguages,
                        supportedFeatures, maxPictures, steuerRelevantesLand);

                    detail.UpdateArtikel(wawi, unicorn, shop,
                        supportedLanguages, knownArtikel, parent, supportedFeatures, maxPictures, steuerRelevantesLand, false, true);

                    artikel.Parent = parent;

                    // The parent is cached under its WawiId, so later children sharing this
                    // VaterArtikel hit the lookup above instead of querying again.
                    if (!knownArtikel.ContainsKey(parent.WawiId))
                        knownArtikel.Add(parent.WawiId, parent);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }
        }

        /// <summary>
        /// Chooses the child kind from two existence checks. Properties plus child rows lead to
        /// Vakos. Properties without child rows lead to plain variation properties. No properties
        /// at all lead to the configurator path. Categories are then inherited, and
        /// VakoDetailsLoaded is reset to false, so a later LoadVakoDetails call performs the full
        /// load.
        /// </summary>
        private void AddMinimumChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, Artikel artikel,
            List<Features> supportedFeatures, ShopSettings shopSettings)
        {
            if (wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, artikel.WawiId).ExecuteFirst() != null)
            {
                if (wawi.Select<TArtikel>().Where(Columns.VaterArtikel, artikel.WawiId).ExecuteFirst() != null)
                {
                    AddMinimumVakos(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, shopSettings);
                }
                else
                {
                    AddMinimumVariationsEigenschaften(unicorn, wawi, shop, artikel);
                }
            }
            else
            {
                AddMinimumKonfigartikel(wawi, unicorn, shop, artikel, supportedFeatures, shopSettings);
            }
            InheritCategories(wawi, shop, artikel);
            artikel.VakoDetailsLoaded = false;
        }

        /// <summary>
        /// Full counterpart of AddMinimumChildren, with the same three-way choice of Vakos,
        /// variation properties or configurator. The VakoDetailsLoaded flag makes repeated calls
        /// return at once, and it is only set after the full load has run.
        /// </summary>
        public static void LoadVakoDetails(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, Artikel artikel,
            List<Features> supportedFeatures, ShopSettings shopSettings, int maxPictures, Land steuerRelevantesLand)
        {
            if (artikel.VakoDetailsLoaded)
                return;
            if (wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, artikel.WawiId).ExecuteFirst() != null)
            {
                if (wawi.Select<TArtikel>().Where(Columns.VaterArtikel, artikel.WawiId).ExecuteFirst() != null)
                {
                    AddVakos(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, maxPictures, steuerRelevantesLand, shopSettings);
                }
                else
                {
                    AddVariationsEigenschaften(unicorn, wawi, shop, artikel, supportedFeatures);
                }
            }
            else
            {
                AddKonfigartikel(wawi, unicorn, shop, artikel, supportedFeatures, shopSettings);
            }

            ArtikelSettings settings = SettingsConnector.LoadSettings(unicorn, shop, artikel);
            // Settings are loaded once for the article and applied to each VakoArtikel in list
            // order.
            artikel.VakoArtikel.ForEach(new Action<VakoArtikel>(settings.Apply));
            InheritCategories(wawi, shop, artikel);
            artikel.VakoDetailsLoaded = true;
        }

        /// <summary>
        /// Builds one VakoArtikel per active child row, in Sort order, and hands each to onVako as
        /// soon as it is complete. Wawi versions below JtlConnector.MinVersion are delegated to
        /// TArtikel2.LoadVakos, which handles the whole call.
        /// </summary>
        public static void LoadVakos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel,
            Action<VakoArtikel> onVako, List<Features> supportedFeatures, ShopSettings shopSettings, Land steuerRelevantesLand)
        {
            var version = TVersion.GetVersion(wawi, shop);
            if (version < JtlConnector.MinVersion)
            {
                TArtikel2.LoadVakos(wawi, unicorn, shop, artikel, onVako, supportedFeatures, shopSettings);
                return;
            }
            // Only rows with Aktiv set to Y are read, so inactive children produce no callback. No
            // active children ends the method without any call.
            var details = wawi.Select<TArtikel>().Where(Columns.VaterArtikel, artikel.WawiId)
                .Where(Columns.Aktiv, "Y")
                .OrderBy(Columns.Sort)
                .Execute();
            if (details.Count == 0)
                return;
            foreach (var detail in details)
            {
                // A stand-alone Artikel carrying only the child's Id is enough for this lookup.
                // Only the description's Name is used further down.
                var description = TArtikelBeschreibung.GetComplete(wawi, new Artikel { WawiId = detail.Id },
                    Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                // Keyed by property, as the lookup below uses the property WawiId; one value per
                // property is assumed.
                var kombiWerte = wawi.Select<TEigenschaftKombiWert>().Where(TEigenschaftKombiWert.Columns.EigenschaftKombi, detail.EigenschaftKombi).Execute().Assoc(k => k.Eigenschaft);
                var vako = new VakoArtikel(artikel, shopSettings.InheritAttributeToParent);
                // Each property of the parent is matched against this child's combination values.
                // A value property with no value for this child is left out, while free-text
                // properties are copied whatever the combination holds.
                foreach (EigenschaftBase eigenschaftName in artikel.EigenschaftenNamen)
                {
                    var eigentlicheEigenschaft = eigenschaftName as WertEigenschaft;
                    var freitextEigenschaft = eigenschaftName as FreitextEigenschaft;

                    if (eigentlicheEigenschaft != null && kombiWerte.ContainsKey(eigenschaftName.WawiId))
                    {
                        var kombiWert = kombiWerte[eigenschaftName.WawiId];
                        var eigenschaftswert = wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, kombiWert.EigenschaftWert)
                            .ExecuteFirst();

                        if (eigenschaftswert != null)
                        {
                            var conv = eigenschaftswert.ConvertWithImage(unicorn, wawi, shop, eigenschaftName);
                            if (conv.Wert != null)
                            {
                                var wertEigenschaftAdd = new WertEigenschaft(eigenschaftName, conv);
                                // Guard against duplicates: a given property/value pair is added
                                // to a Vako only once.
                                if (!vako.Eigenschaften.Any(eigenschaft => eigenschaft.Eigenschaft.WawiId == wertEigenschaftAdd.Eigenschaft.WawiId && eigenschaft.Wert.WawiId == wertEigenschaftAdd.Wert.WawiId))
                                {
                                    vako.Eigenschaften.Add(wertEigenschaftAdd);
                                }
                            }
                        }
                        // For each supported language the list is created first, so the language
                        // always gets a key. An entry is added only when TEigenschaftSprache holds
                        // a non-empty translated property name, which then replaces the default
                        // name before the value is converted in that language.
                        if (artikel.SupportedLanguages != null)
                        {
                            foreach (var language in artikel.SupportedLanguages)
                            {
                                if (!vako.EigenschaftenMultiLanguage.ContainsKey(language))
                                    vako.EigenschaftenMultiLanguage[language] = new List<WertEigenschaft>();
                                var eigenschaftBase = new EigenschaftBase(eigenschaftName, language);
                                var sprache = TSpracheUsed.FindByIso(wawi, language);
                                if (eigenschaftBase != null && sprache != null)
                                {
                                    var sprachIso = sprache;
                                    var eigenschaftSprache = wawi.Select<TEigenschaftSprache>()
                                        .Where(TEigenschaftSprache.Columns.Eigenschaft, eigenschaftBase.WawiId)
                                        .Where(TEigenschaftSprache.Columns.Sprache, sprachIso.WawiId).ExecuteFirst();
                                    if (eigenschaftSprache != null && TextUtils.HasContent(eigenschaftSprache.Name, false))
                                    {
                                        eigenschaftBase.Name = eigenschaftSprache.Name;
                                        var conv = eigenschaftswert.ConvertWithImage(unicorn, wawi, shop, eigenschaftBase, language);
                                        if (conv.Wert != null)
                                        {
                                            var wertEigenschaftAdd = new WertEigenschaft(eigenschaftBase, conv);
                                            {
                                                // Same duplicate guard as above, applied per
                                                // language list.
                                                if (!vako.EigenschaftenMultiLanguage[language].Any(eigenschaft => eigenschaft.Wert.WawiId == wertEigenschaftAdd.Wert.WawiId && eigenschaft.Eigenschaft.WawiId == wertEigenschaftAdd.Eigenschaft.WawiId))
                                                {
                                                    vako.EigenschaftenMultiLanguage[language].Add(wertEigenschaftAdd);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (freitextEigenschaft != null)
                    {
                        vako.FreitextEigenschaften.Add(freitextEigenschaft);
                    }
                }
                vako.WawiId = (int)detail.Id;
                vako.Name = description.Name;
                TMedienDatei.AddMedienDateien(wawi, unicorn, shop, vako);
                TArtikelbildPlattform.AddImages(unicorn, wawi, shop, vako, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                vako.LagerbestandWawi = VLagerbestandEx.GetLagerbestand(wawi, vako);
                // The tax zone starts at 1. It stays 1 when no TFirma row is found, when the
                // lookup throws, or when the resolved zone is zero or below.
                long steuerzone = 1;
                TFirma tFirma = null;
                try
                {
                    ExceptionUtils.DoCatched(() => tFirma = wawi.Select<TFirma>().ExecuteFirst(), false);
                    if (tFirma != null)
                    {
                        // The company's country and the zones for the tax-relevant country pick
                        // the zone. When no tax-relevant country is given, the ISO code DE is
                        // used.
                        steuerzone = TSteuerzoneLand.GetSteuerzone(wawi, shop, Land.GetLandFromIso(tFirma.LandISO),
                            TSteuerzone.GetSteuerzonen(wawi, (int)tFirma.Id, steuerRelevantesLand?.Iso2 ?? "DE"));
                        if (steuerzone <= 0) steuerzone = 1;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                TSteuersatz tSteuersatz = null;

                try
                {
                    tSteuersatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerklasse, detail.Steuerklasse)
                        .Where(TSteuersatz.Columns.Steuerzone, steuerzone).ExecuteFirst();
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on getting tSteuersatz");
                    Log.Warning(e);
                }

                // A fallback rate object ensures that tSteuersatz is set before MwSt is derived
                // from it below.
                if (tSteuersatz == null)
                {
                    Log.Warning("tSteuersatz was null, creating fallback");
                    tSteuersatz = new TSteuersatz { Steuersatz = 19 };
                }

                // The offer price is net. A value of zero or below means no offer, so the offer
                // date stays null and PreisReduziert becomes zero further down.
                var preisSonderangebot = GetNettoSonderpreis(wawi, unicorn, shop, vako, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                vako.SonderpreisDatum = preisSonderangebot <= 0 ? null : GetSonderpreisDatum(wawi, shop, vako);
                if (!shopSettings.NoTaric)
                {
                    vako.Taric = detail.Taric;
                }

                if (!shopSettings.NoHerkunftsland)
                {
                    vako.Herkunftsland = detail.Herkunftsland;
                }

                // The active flag is taken from the row here. It may be narrowed at the end by the
                // stock rule.
                vako.MultiAktiv.ValueWawi = detail.Aktiv;
                vako.MwSt = Steuer.GetSteuer(tSteuersatz.Steuersatz);
                // The gross price is computed from the row's net price and the tax rate just
                // chosen.
                vako.Preis = JtlConnector.CalcBrutto(detail.VKNetto, vako.MwSt);


                TWaehrung defaultTWaehrung = null;
                try
                {
                    defaultTWaehrung = TWaehrung.GetDefault(wawi);
                    if (defaultTWaehrung != null)
                    {
                        vako.OriginalWaehrung = WaehrungsUtil.MapFromIso(defaultTWaehrung.EAMapping);
                    }
                }
                catch (Exception exc)
                {
                    Log.Warning(exc);
                }

                // The reduced gross price comes from the net offer price and a tax object rebuilt
                // from the Vako's own rate.
                vako.PreisReduziert = preisSonderangebot > 0 ? CalcBrutto(preisSonderangebot, Steuer.GetSteuer(vako.MwSt.Satz)) : decimal.Zero;

                // The UVP is copied when keinuvp is absent or set to nein. Any other value leaves
                // PreisUvp unchanged here, and NoUvp below still zeroes it.
                if (artikel.FunktionsAttribute == null || !artikel.FunktionsAttribute.ContainsKey("keinuvp") || artikel.FunktionsAttribute["keinuvp"].ToLower().Equals("nein"))
                {
                    vako.PreisUvp = detail.UVP;
                }

                if (shopSettings != null && shopSettings.NoUvp)
                {
                    vako.PreisUvp = decimal.Zero;
                }
                // Staffel prices are read for the child row through a stand-alone Artikel that
                // carries only its Id.
                vako.StaffelPreise = TPreise.GetStaffelpreise(wawi, unicorn, shop, new Artikel { WawiId = detail.Id }, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));

                // ISBN, EAN and MPN come from the parent article, each unless its matching No
                // setting is on. The ASIN is copied in every case.
                if (!shopSettings.NoIsbn)
                {
                    vako.Isbn = artikel.Isbn;
                }
                if (!shopSettings.NoEan)
                {
                    vako.Ean = artikel.Ean;
                }
                if (!shopSettings.NoHan)
                {
                    vako.Mpn = artikel.Mpn;
                }
                vako.Asin = artikel.Asin;
                if (detail != null)
                {
                    vako.Bearbeitungszeit = detail.Bearbeitungszeit;
                }
                // A base price is set only when the row has VPE enabled and its measure unit has a
                // display code. The VPE value is the amount.
                var massEinheit = wawi.Select<TMassEinheit>().Where(TMassEinheit.Columns.Id, detail.MassEinheit).ExecuteFirst();
                vako.Grundpreis = detail.VPE && massEinheit != null && massEinheit.DisplayCode != null ?
                    Grundpreis.Create(massEinheit.DisplayCode, (float) detail.VPEWert) : null;
                // When the row names a different base-price unit with a display code, MassMenge is
                // converted into that unit. This only happens if both units reduce to the same
                // reference unit; otherwise the VPE-based base price stays.
                if (vako.Grundpreis != null && detail.GrundPreisEinheit > 0)
                {
                    var grundPreisEinheitCode = wawi.Select<TMassEinheit>().Where(TMassEinheit.Columns.Id, detail.GrundPreisEinheit)
                        .ExecuteFirst();
                    if (grundPreisEinheitCode != null && detail.MassEinheit != detail.GrundPreisEinheit && TextUtils.HasContent(grundPreisEinheitCode.DisplayCode, false))
                    {
                        var wert = (double)detail.MassMenge;

                        var massEinheitBaseId = massEinheit.BezugsMassEinheit > 0
                            ? massEinheit.BezugsMassEinheit
                            : massEinheit.Id;
                        var grundPreisEinheitBaseId = grundPreisEinheitCode.BezugsMassEinheit > 0
                            ? grundPreisEinheitCode.BezugsMassEinheit
                            : grundPreisEinheitCode.Id;
                        // A unit without a reference counts as its own base. Because the two unit
                        // IDs differ at this point, two such units never match.
                        if (massEinheitBaseId == grundPreisEinheitBaseId)
                        {
                            // Example: MassMenge 500 in a unit with reference factor 0.001 gives
                            // 0.5 in the reference unit. A base-price unit with factor 1 to that
                            // same reference leaves 0.5, which becomes the base-price amount.
                            if (massEinheit.BezugsMassEinheit > 0)
                            {
                                wert = (double) detail.MassMenge * (double) massEinheit.BezugsMassEinheitFaktor;
                            }
                            if (grundPreisEinheitCode.BezugsMassEinheit > 0)
                            {
                                wert = wert / (double) grundPreisEinheitCode.BezugsMassEinheitFaktor;
                            }

                            var grundpreis = Grundpreis.Create(grundPreisEinheitCode.DisplayCode, wert);
                            if (grundpreis != null)
                            {
                                vako.Grundpreis = grundpreis;
                            }
                        }
                    }
                }
                vako.LastCheck = detail.TimeStamp;
                vako.LastChange = detail.Mod;

                // The stock policy applies when stock is tracked and is not allowed to go below
                // zero.
                vako.StockPolicyWawi = detail.LagerAktiv && !detail.LagerKleinerNull;
                // Without the STOCK_MINUS feature, a Vako whose stock policy applies stays active
                // only while its stock is above zero. For example, Aktiv true with the policy on
                // and stock 0 gives false.
                if (!supportedFeatures.Contains(Features.STOCK_MINUS))
                {
                    vako.MultiAktiv.ValueWawi = detail.Aktiv && (!vako.StockPolicy || vako.Lagerbestand > decimal.Zero);
                }
                // The callback runs once per active child, after every field above has been set.
                onVako.Invoke(vako);
            }
        }
    }
}
