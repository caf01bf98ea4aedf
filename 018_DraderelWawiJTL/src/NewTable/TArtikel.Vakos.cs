/*
 * Builds the variant (vako) entries of a parent Artikel from its active child articles in the JTL
 * Wawi database. AddMinimumVakos gives each active child a VakoArtikel carrying only tax, price,
 * special price, scale prices and currency. AddVakos first merges the parent's property names,
 * then fills each child through UpdateVako, which copies the parent's categories and property
 * names, loads the child's article data and attaches the child's combination values per language.
 * Both public methods first check the Wawi version and hand older databases to TArtikel2.AddVakos.
 * Both refuse parents with more than 10,000 active children and write their results into the
 * passed artikel in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using TArtikel2 = Draderel.Wawi.JTL.Table.TArtikel2;
using TEigenschaft = Draderel.Wawi.JTL.Table.TEigenschaft;
using TEigenschaftwert = Draderel.Wawi.JTL.Table.TEigenschaftwert;
using WawiTable = Draderel.Wawi.JTL.Table.WawiTable;
using TFirma = Draderel.Wawi.JTL.Table.TFirma;
using TPreise = Draderel.Wawi.JTL.Table.TPreise;
using TSpracheUsed = Draderel.Wawi.JTL.Table.TSpracheUsed;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Jtl Artikel
    /// </summary>
    public partial class TArtikel : WawiTable
    {
        /// <summary>
        /// Add all minimum vakos of a given Artikel based on all its childs
        /// </summary>
        public static void AddMinimumVakos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, Artikel artikel, List<Features> supportedFeatures, ShopSettings shopSettings)
        {
            // Below JtlConnector.MinVersion the whole job goes to TArtikel2.AddVakos, and this
            // method returns without building any vako itself.
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                TArtikel2.AddVakos(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, shopSettings);
                return;
            }

            // The count comparison is only a shortcut: when the artikel already has as many
            // languages as the shop list, or more, the loop is skipped even if the sets differ.
            // Otherwise the Contains check keeps languages from being added twice.
            if (artikel.SupportedLanguages.Count < supportedLanguages.Count)
            {
                foreach (Sprache supportedLanguage in supportedLanguages)
                {
                    if (!artikel.SupportedLanguages.Contains(supportedLanguage))
                    {
                        artikel.SupportedLanguages.Add(supportedLanguage);
                    }
                }
            }

            // Active children (Aktiv = "Y") are counted through VaterArtikel before any are
            // loaded. A parent with 10,001 children throws NotSupportedException before a child
            // row is read, while exactly 10,000 passes.
            long countKind = wawi.AggregateFunction<TArtikel>().Count(Columns.ID).Where(Columns.VaterArtikel, artikel.WawiId).Where(Columns.Aktiv, "Y").ExecuteInt64();
            if (countKind > 10_000)
            {
                throw new NotSupportedException("Artikel has to many vakos(" + countKind + ")");
            }


            // Children are read in Sort order, and each appends one entry at the end of the loop,
            // so artikel.VakoArtikel follows that order.
            foreach (TArtikel tArtikelKind in wawi.Select<TArtikel>().Where(Columns.VaterArtikel, artikel.WawiId).Where(Columns.Aktiv, "Y").OrderBy(Columns.Sort).Execute())
            {
                VakoArtikel vakoArtikel = new VakoArtikel(artikel, shopSettings.InheritAttributeToParent);

                // The configured company's country ISO is looked up in the tax zone table. If that
                // gives no row, the row for ISO "DE" is tried, and if that also gives nothing the
                // zone stays 1. A lookup that yields no row leaves its variable null, which
                // triggers the next fallback.
                long taxZone = 1;
                try
                {
                    TFirma tFirma = null;
                    TSteuerzoneLand tSteuerzoneLand = null;
                    ExceptionUtils.DoCatched(() =>
                    {
                        tFirma = wawi.Select<TFirma>().Where(TFirma.Columns.ID, shopSettings.JtlAccess.Company).ExecuteFirst();
                    }, false, Log.LogLevel.Verbose);
                    if (tFirma != null)
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            tSteuerzoneLand = wawi.Select<TSteuerzoneLand>().Where(TSteuerzoneLand.Columns.Iso, tFirma.LandISO).ExecuteFirst();
                        }, false, Log.LogLevel.Verbose);
                    }

                    if (tSteuerzoneLand == null)
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            tSteuerzoneLand = wawi.Select<TSteuerzoneLand>().Where(TSteuerzoneLand.Columns.Iso, "DE").ExecuteFirst();
                        }, false, Log.LogLevel.Verbose);
                    }

                    if (tSteuerzoneLand != null)
                    {
                        taxZone = tSteuerzoneLand.Steuerzone;
                    }

                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                // The rate row must match both the child's tax class and the zone found above. A
                // failing or empty query ends in the fallback row below.
                TSteuersatz tSteuersatz = null;
                try
                {
                    tSteuersatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerklasse, tArtikelKind.Steuerklasse).Where(TSteuersatz.Columns.Steuerzone, taxZone).ExecuteFirst();
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on getting tSteuersatz");
                    Log.Warning(e);
                }

                if (tSteuersatz == null)
                {
                    Log.Warning("tSteuersatz was null, creating fallback");
                    // With this fallback row carrying Steuersatz 19, GetSteuer and the price steps
                    // still receive a value when no rate row exists.
                    tSteuersatz = new TSteuersatz()
                    {
                        Steuersatz = 19
                    };
                }

                // Each step below has its own try block, so a failing step leaves its field as the
                // VakoArtikel constructor set it and the later steps still run. MwSt is set first
                // because the gross price and the reduced price are both derived from it.
                try
                {
                    vakoArtikel.MwSt = Steuer.GetSteuer(tSteuersatz.Steuersatz);
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on adding mwst");
                    Log.Warning(e);
                }

                try
                {
                    // The gross price is computed from the child's net sale price VKNetto and the
                    // tax just set.
                    vakoArtikel.Preis = JtlConnector.CalcBrutto(tArtikelKind.VKNetto, vakoArtikel.MwSt);
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on adding preis");
                    Log.Warning(e);
                }

                TWaehrung defaultWaehrung = null;
                try
                {
                    // When GetDefault returns null, OriginalWaehrung is left untouched; otherwise
                    // it is mapped from the currency's EAMapping ISO value.
                    defaultWaehrung = TWaehrung.GetDefault(wawi);
                    if(defaultWaehrung != null)
                        vakoArtikel.OriginalWaehrung = WaehrungsUtil.MapFromIso(defaultWaehrung.EAMapping);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                try
                {
                    // A net special price of zero or less counts as none: sonderpreisNetto 0 gives
                    // SonderpreisDatum null and PreisReduziert 0. A positive value fetches the
                    // date and converts the net amount to gross with the same MwSt as the regular
                    // price.
                    decimal sonderpreisNetto = GetNettoSonderpreis(wawi, unicorn, shop, vakoArtikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                    vakoArtikel.SonderpreisDatum = sonderpreisNetto > 0 ? GetSonderpreisDatum(wawi, shop, vakoArtikel) : null;
                    vakoArtikel.PreisReduziert = sonderpreisNetto > 0 ? CalcBrutto(sonderpreisNetto, vakoArtikel.MwSt) : 0;
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on adding reduced");
                    Log.Warning(e);
                }

                try
                {
                    // Scale prices and SetPreis receive the same int-converted
                    // ArticleDetailsFromShop argument as GetNettoSonderpreis above.
                    vakoArtikel.StaffelPreise = TPreise.GetStaffelpreise(wawi, unicorn, shop, vakoArtikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on adding staffelpreis");
                    Log.Warning(e);
                }

                //Preis JTLWrapper hinzufügen
                try
                {
                    TPreise.SetPreis(wawi, unicorn, shop, vakoArtikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                }
                catch (Exception e)
                {
                    Log.Warning("Problem on set preise");
                    Log.Warning(e);
                }

                // The parent's active properties are queried again for each child and merged into
                // the parent's EigenschaftenNamen. A property whose Convert throws is skipped
                // silently, and an existing name is not added twice, so children after the first
                // add nothing new here.
                List<TEigenschaft> eigenschaften = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, artikel.WawiId)
                    .Where(TEigenschaft.Columns.Aktiv, "Y").OrderBy(TEigenschaft.Columns.Sort).Execute();

                if (eigenschaften != null && eigenschaften.Count > 0)
                {
                    foreach (TEigenschaft eigenschaft in eigenschaften)
                    {
                        EigenschaftBase baseEigenschaft = null;
                        try
                        {
                            baseEigenschaft = eigenschaft.Convert(wawi);
                        }
                        catch
                        {

                        }

                        if (baseEigenschaft != null && !artikel.EigenschaftenNamen.Any(x => x.Name.Equals(baseEigenschaft.Name)))
                        {
                            artikel.EigenschaftenNamen.Add(baseEigenschaft);
                        }
                    }
                }

                // The vako's own name list is replaced by its sorted copy only when that copy
                // holds the same number of entries. A result that gained or lost entries leaves
                // the existing order.
                if (vakoArtikel.EigenschaftenNamen.Count > 1)
                {
                    List<EigenschaftBase> properties = vakoArtikel.EigenschaftenNamen.SortByProperty(e => e.Name);
                    if (properties.Count == vakoArtikel.EigenschaftenNamen.Count)
                    {
                        vakoArtikel.EigenschaftenNamen.Clear();
                        vakoArtikel.EigenschaftenNamen.AddRange(properties);
                    }
                }

                // Entries are appended without the VakoHash check used in AddVakos, so calling
                // this method twice on the same artikel adds every child again.
                artikel.VakoArtikel.Add(vakoArtikel);
            }
        }
        /// <summary>
        /// Add all vakos of a given Artikel based on all its childs
        /// </summary>
        public static void AddVakos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, Dictionary<long,Artikel> knownArtikel, Artikel artikel, List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand, ShopSettings shopSettings)
        {
            // This is the same version gate as in AddMinimumVakos. The older path receives neither
            // maxPictures nor steuerRelevantesLand.
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                TArtikel2.AddVakos(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, shopSettings);
                return;
            }

            // The same 10,000 active-child limit is checked before properties or children are
            // loaded.
            long countKind = wawi.AggregateFunction<TArtikel>().Count(Columns.ID).Where(Columns.VaterArtikel, artikel.WawiId).Where(Columns.Aktiv, "Y").ExecuteInt64();
            if (countKind > 10_000)
            {
                throw new NotSupportedException("Artikel has to many vakos(" + countKind + ")");
            }

            // Parent property names are collected and sorted once, before the child loop, because
            // UpdateVako copies artikel.EigenschaftenNamen into every vako and walks it to pick
            // each child's values.
            List<TEigenschaft> eigenschaften = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, artikel.WawiId)
                .Where(TEigenschaft.Columns.Aktiv, "Y").OrderBy(TEigenschaft.Columns.Sort).Execute();

            if (eigenschaften != null && eigenschaften.Count > 0)
            {
                foreach (TEigenschaft eigenschaft in eigenschaften)
                {
                    EigenschaftBase baseEigenschaft = null;
                    try
                    {
                        baseEigenschaft = eigenschaft.Convert(wawi);
                    }
                    catch { }

                    // Properties whose Convert throws are dropped, and a name already in the list
                    // keeps its first form.
                    if (baseEigenschaft != null && !artikel.EigenschaftenNamen.Any(x => x.Name.Equals(baseEigenschaft.Name)))
                    {
                        artikel.EigenschaftenNamen.Add(baseEigenschaft);
                    }
                }

                if (artikel.EigenschaftenNamen.Count > 1)
                {
                    List<EigenschaftBase> properties = artikel.EigenschaftenNamen.SortByProperty(e => e.Name);
                    if (properties.Count == artikel.EigenschaftenNamen.Count)
                    {
                        artikel.EigenschaftenNamen.Clear();
                        artikel.EigenschaftenNamen.AddRange(properties);
                    }
                }
            }

            foreach (TArtikel tArtikelKind in wawi.Select<TArtikel>().Where(Columns.VaterArtikel,artikel.WawiId).Where(Columns.Aktiv,"Y").OrderBy(Columns.Sort).Execute())
            {
                VakoArtikel vakoArtikel = new VakoArtikel(artikel, shopSettings.InheritAttributeToParent);

                UpdateVako(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, vakoArtikel, tArtikelKind, supportedFeatures, maxPictures, steuerRelevantesLand);

                // Vakos are unique by VakoHash: a new hash is appended, and a known hash replaces
                // the earlier entry at its position. If children A and B produce the same hash, A
                // goes to index 0 and B then overwrites index 0, so the later child wins while the
                // first child's place is kept.
                if (!artikel.VakoArtikel.Any(vako => vako.VakoHash.Equals(vakoArtikel.VakoHash)))
                {
                    artikel.VakoArtikel.Add(vakoArtikel);
                }
                else
                {
                    VakoArtikel oldVako = artikel.VakoArtikel.First(vako => vako.VakoHash.Equals(vakoArtikel.VakoHash));
                    int index = artikel.VakoArtikel.IndexOf(oldVako);
                    if (index != -1)
                        artikel.VakoArtikel[index] = vakoArtikel;
                }

            }
        }
        /// <summary>
        /// Update a vako in memory only
        /// </summary>
        private static void UpdateVako(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, Artikel artikel, VakoArtikel vakoArtikel, TArtikel tArtikelKind, List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
        {
            // The collections are created only when null, so the parent's categories and names are
            // appended to whatever a vako already holds.
            if (vakoArtikel.Kategorien == null)
            {
                vakoArtikel.Kategorien = new List<Kategorie>();
            }

            if (vakoArtikel.EigenschaftenNamen == null)
            {
                vakoArtikel.EigenschaftenNamen = new List<EigenschaftBase>();
            }

            if (vakoArtikel.EigenschaftenMultiLanguage == null)
            {
                vakoArtikel.EigenschaftenMultiLanguage = new Dictionary<Sprache, List<WertEigenschaft>>();
            }

            // The vako starts from the parent's categories and property names, then is re-sorted
            // by name under the same count guard as in the callers.
            vakoArtikel.Kategorien.AddRange(artikel.Kategorien);
            vakoArtikel.EigenschaftenNamen.AddRange(artikel.EigenschaftenNamen);

            if (vakoArtikel.EigenschaftenNamen.Count > 1)
            {
                List<EigenschaftBase> properties = vakoArtikel.EigenschaftenNamen.SortByProperty(e => e.Name);
                if (properties.Count == vakoArtikel.EigenschaftenNamen.Count)
                {
                    vakoArtikel.EigenschaftenNamen.Clear();
                    vakoArtikel.EigenschaftenNamen.AddRange(properties);
                }
            }


            // The vako is filled from the child row before the property values are attached below.
            tArtikelKind.UpdateArtikel(wawi, unicorn, shop, supportedLanguages, knownArtikel, vakoArtikel, supportedFeatures, maxPictures, steuerRelevantesLand, true, false);

            // Maps the child's combination values by property ID, so each parent property below
            // finds this child's value with one dictionary lookup. Properties absent from the
            // combination get no value.
            Dictionary<long, TEigenschaftKombiWert> eigAssoc = wawi.Select<TEigenschaftKombiWert>().Where(TEigenschaftKombiWert.Columns.EigenschaftKombi, tArtikelKind.EigenschaftKombi).Execute().Assoc(k => k.Eigenschaft);

            foreach (EigenschaftBase eigenschaft in artikel.EigenschaftenNamen)
            {
                // Only value properties can take a combination value; free-text properties are
                // passed through at the end of the loop. A property of neither type adds nothing.
                WertEigenschaft wertEigenschaft = eigenschaft as WertEigenschaft;
                FreitextEigenschaft freitextEigenschaft = eigenschaft as FreitextEigenschaft;

                if (wertEigenschaft != null && eigAssoc.ContainsKey(eigenschaft.WawiId))
                {
                    TEigenschaftKombiWert eigKombiWert = eigAssoc[eigenschaft.WawiId];

                    // The value row is loaded by the ID in the combination entry. A missing row
                    // skips both the default value and all translations for this property.
                    TEigenschaftwert tEigenschaftwert = wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, eigKombiWert.EigenschaftWert).ExecuteFirst();
                    if (tEigenschaftwert != null)
                    {
                        Eigenschaftswert eigenschaftswert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, shop, eigenschaft);
                        // A value whose Wert is null is not added, and a name already present in
                        // Eigenschaften keeps its first value.
                        if (eigenschaftswert.Wert != null)
                        {
                            WertEigenschaft newEigenschaftHinzufuegen = new WertEigenschaft(eigenschaft, eigenschaftswert);
                            if (!vakoArtikel.Eigenschaften.Any(x=> x.Name.Equals(newEigenschaftHinzufuegen.Name)))
                            {
                                vakoArtikel.Eigenschaften.Add(newEigenschaftHinzufuegen);
                            }
                        }

                        if (artikel.SupportedLanguages != null)
                        {
                            foreach (Sprache supportedLanguage in artikel.SupportedLanguages)
                            {
                                if (!vakoArtikel.EigenschaftenMultiLanguage.ContainsKey(supportedLanguage))
                                {
                                    vakoArtikel.EigenschaftenMultiLanguage[supportedLanguage] = new List<WertEigenschaft>();
                                }

                                // Each artikel language gets a per-language clone of the property,
                                // with the language resolved through TSpracheUsed. Without a
                                // translated name that has content, that language gets no entry
                                // for this property, though its empty list was still created
                                // above.
                                EigenschaftBase eigenschaftClone = new EigenschaftBase(eigenschaft, supportedLanguage);
                                Sprache tSprache = TSpracheUsed.FindByIso(wawi, supportedLanguage);

                                if (eigenschaftClone != null && tSprache != null)
                                {

                                    TEigenschaftSprache tEigenschaftSprache = wawi.Select<TEigenschaftSprache>()
                                        .Where(TEigenschaftSprache.Columns.Eigenschaft, eigenschaftClone.WawiId)
                                        .Where(TEigenschaftSprache.Columns.Sprache, tSprache.WawiId).ExecuteFirst();
                                    if (tEigenschaftSprache != null)
                                    {
                                        if (tEigenschaftSprache.Name.HasContent())
                                        {
                                            eigenschaftClone.Name = tEigenschaftSprache.Name;
                                            // The value is converted again in the target language,
                                            // using the clone that carries the translated name. It
                                            // is added at most once per name within that
                                            // language's list.
                                            Eigenschaftswert eigenschaftswertMultiLang = tEigenschaftwert.ConvertWithImage(unicorn, wawi, shop, eigenschaftClone, supportedLanguage);
                                            if (eigenschaftswertMultiLang.Wert != null)
                                            {
                                                WertEigenschaft newEigenschaftHinzufuegenMultiLang = new WertEigenschaft(eigenschaftClone, eigenschaftswertMultiLang);
                                                if (!vakoArtikel.EigenschaftenMultiLanguage[supportedLanguage].Any(x => x.Name.Equals(newEigenschaftHinzufuegenMultiLang.Name)))
                                                {
                                                    vakoArtikel.EigenschaftenMultiLanguage[supportedLanguage].Add(newEigenschaftHinzufuegenMultiLang);
                                                }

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
                    // Free-text properties are added without a name check, one entry per such
                    // property in the parent's list.
                    vakoArtikel.FreitextEigenschaften.Add(freitextEigenschaft);
                }
            }

            // The collected values get a final sort by name under the same count guard.
            if (vakoArtikel.Eigenschaften.Count > 1)
            {
                List<WertEigenschaft> properties = vakoArtikel.Eigenschaften.SortByProperty(e => e.Name);
                if (properties.Count == vakoArtikel.Eigenschaften.Count)
                {
                    vakoArtikel.Eigenschaften.Clear();
                    vakoArtikel.Eigenschaften.AddRange(properties);
                }
            }
        }
    }
}
