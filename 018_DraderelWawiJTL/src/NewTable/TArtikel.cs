/*
 * Refreshes the property names and values of an article's variant entries from the Wawi database,
 * reads an article's EAN or UPC, and builds Artikel objects from a TArtikel row. Update and GetEan
 * first compare the database version with JtlConnector.MinVersion and hand older databases to
 * TArtikel2, so the queries here run only against newer schemas. Update changes the passed Artikel
 * in place. Any exception thrown while refreshing a single property is logged as a warning and not
 * rethrown, so the remaining properties are still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Wawi.JTL.Table;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
    public partial class TArtikel : WawiTable
    {
        /// <summary>
        /// Overwrites each property's Name and its value's text with the current texts stored in
        /// the Wawi, using the standard language for the plain property list and each entry's own
        /// language for the multi-language list.
        /// </summary>
        public static void Update(DatabaseConnector wawi, UShop shop, Artikel artikel)
        {
            // Databases below the minimum version go to TArtikel2 and skip all the work below.
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                TArtikel2.Update(wawi, shop, artikel);
                return;
            }
            // Looked up once and reused for every property; when it is null, the language-specific
            // query is skipped and only the first-language fallback runs.
            var wawiLanguage = TSpracheUsed.GetStandard(wawi);
            foreach (var vakoArtikel in artikel.VakoArtikel)
            {
                foreach (var wertEigenschaft in vakoArtikel.Eigenschaften)
                {
                    // The try is per property, so a failing lookup for one property only logs a
                    // warning and the loop moves on to the next.
                    try
                    {
                        //get all dependent objects for property
                        var tEigenschaft =  wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.ID, wertEigenschaft.WawiId).ExecuteFirst();
                        TEigenschaftSprache tEigenschaftSprache = null;
                        if (wawiLanguage != null)
                        {
                            tEigenschaftSprache = wawi.Select<TEigenschaftSprache>().Where(TEigenschaftSprache.Columns.Eigenschaft, tEigenschaft.Id).Where(TEigenschaftSprache.Columns.Sprache, wawiLanguage.WawiId).ExecuteFirst();
                        }
                        // Runs when no standard language exists or it has no text for this
                        // property, and then takes whichever language row the query returns first.
                        if (tEigenschaftSprache == null)
                        {
                            //take first language
                            tEigenschaftSprache = wawi.Select<TEigenschaftSprache>().Where(TEigenschaftSprache.Columns.Eigenschaft, tEigenschaft.Id).ExecuteFirst();
                        }
                        if (tEigenschaft != null)
                        {
                            //update the propery name just in case
                            wertEigenschaft.Name = tEigenschaftSprache.Name;
                        }
                        var tEigenschaftwert =
                               wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, wertEigenschaft.Wert.WawiId).ExecuteFirst();
                        if (tEigenschaftwert != null)
                        {
                            //update the value name just in case
                            wertEigenschaft.Wert.Wert = tEigenschaftwert.Convert(wawi, wawiLanguage).Wert;
                            // Records the language the value text was converted for, which is the
                            // standard language and may be null.
                            wertEigenschaft.Wert.Sprache = wawiLanguage;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }

                // Each entry pairs a language (Key) with the properties to be named in that
                // language (Value).
                foreach (var multiLanguageProperty in vakoArtikel.EigenschaftenMultiLanguage)
                {
                    // This outer try catches failures that the inner per-property try does not
                    // cover, such as enumerating the entry's property list.
                    try
                    {
                        //all properties in the same language
                        var language = multiLanguageProperty.Key;
                        foreach (var wertEigenschaft in multiLanguageProperty.Value)
                        {
                            try
                            {
                                //get all dependent objects for property
                                var tEigenschaft = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.ID, wertEigenschaft.WawiId).ExecuteFirst();
                                TEigenschaftSprache tEigenschaftSprache = null;

                                // Unlike the first loop, there is no null check on the language
                                // here; a null Key throws and is caught by the per-property
                                // handler.
                                tEigenschaftSprache = wawi.Select<TEigenschaftSprache>().Where(TEigenschaftSprache.Columns.Eigenschaft, tEigenschaft.Id).Where(TEigenschaftSprache.Columns.Sprache, language.WawiId).ExecuteFirst();

                                if (tEigenschaftSprache == null)
                                {
                                    //take first language
                                    tEigenschaftSprache = wawi.Select<TEigenschaftSprache>().Where(TEigenschaftSprache.Columns.Eigenschaft, tEigenschaft.Id).ExecuteFirst();
                                }
                                if (tEigenschaft != null)
                                {
                                    //update the propery name just in case
                                    wertEigenschaft.Name = tEigenschaftSprache.Name;
                                }
                                var tEigenschaftwert =
                                       wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, wertEigenschaft.Wert.WawiId).ExecuteFirst();
                                if (tEigenschaftwert != null)
                                {
                                    //update the value name just in case
                                    wertEigenschaft.Wert.Wert = tEigenschaftwert.Convert(wawi, language).Wert;
                                    // The value is tagged with the entry's language, so each
                                    // language group keeps its own texts.
                                    wertEigenschaft.Wert.Sprache = language;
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
                }

            }
        }

        /// <summary>
        /// Returns an empty option when the article row does not exist; otherwise the UPC, when
        /// the shop uses UPC instead of EAN, or the barcode column is mapped.
        /// </summary>
        public static Option<string> GetEan(DatabaseConnector wawi, UShop shop, Artikel artikel, ShopSettings settings)
        {
            // Older databases use TArtikel2's version, which takes no shop argument.
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TArtikel2.GetEan(wawi, artikel, settings);
            }
            if (settings.UseUpcInsteadEan)
            {
                // Option.Create wraps the possibly missing row, so Map only reads the column when
                // the article exists.
                return Option<TArtikel>.Create(wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, artikel.WawiId).ExecuteFirst()).Map(tArtikel => tArtikel.UPC);
            }

            return Option<TArtikel>.Create(wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, artikel.WawiId).ExecuteFirst()).Map(tArtikel => tArtikel.Barcode);
        }

        /// <summary>
        /// Builds a new Artikel from this row's basic properties only; the null and false arguments
        /// are passed unchanged to AddBasicProperties.
        /// </summary>
        public Artikel CreateChangeArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, List<Features> supportedFeatures,
            int maxPictures, Land steuerRelevantesLand)
        {
            var result = new Artikel();
            AddBasicProperties(wawi, unicorn, shop, result, supportedLanguages, supportedFeatures, maxPictures, null, steuerRelevantesLand, false);
            return result;
        }

        /// <summary>
        /// Static form that calls the instance CreateMinimumArtikel on the given row with the same
        /// arguments; a null artikel throws a NullReferenceException.
        /// </summary>
        public static Artikel CreateMinimumArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures,
            int maxPictures, Land steuerRelevantesLand)
        {

            return artikel.CreateMinimumArtikel(wawi, unicorn, shop, supportedLanguages, supportedFeatures, maxPictures,
                steuerRelevantesLand);

        }
    }
}
