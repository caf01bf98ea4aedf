/*
 * Reads articles and variants from the merchandise database (the wawi connector), refreshes the
 * stored copies held in the unicorn connector, and hands each result to caller callbacks. The
 * static helpers look up the database version through TVersion.GetVersion first and pass the call
 * to JtlConnector2 when that version is below MinVersion. The instance methods run a select or
 * read a stored list, convert or update each row, and then route it to onArtikel,
 * onInactiveArtikel or onError. ThreadInterruptedException is always rethrown, so an interrupted
 * worker stops even inside the per-row error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using TArtikelShop = Draderel.Wawi.JTL.NewTable.TArtikelShop;
using TEigenschaftWertPict = Draderel.Wawi.JTL.NewTable.TEigenschaftWertPict;
using TSpracheUsed = Draderel.Wawi.JTL.NewTable.TSpracheUsed;
using Draderel.Common.Logging;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Exceptions;
using Draderel.Utils;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Exchange;
using Draderel.Common.Utils;
using Draderel.Common.Enums;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector
    {
        public const Int32 PlatformDraderel = 140;

        public const String NichtFreigegeben = "Bestellung noch nicht freigegeben";

        public const String MarktplatzAttribut = "Marktplatz";
        public const String LieferadresseOriginalAttribut = "Original Lieferadresse";
        public const String LieferadresseChangesAttribut = "Korrekturen der Lieferadresse";
        public const String MailReOriginalAttribut = "Original Rechnungsadressenmail";
        public const String MailLiOriginalAttribut = "Original Lieferadressenmail";
        public const String OriginalWaehrungAttribut = "Original Waehrung";
        public const String OriginalGesamtkostenAttribut = "Original Gesamtkosten";



        #region public static JtlConnector Create(DatabaseConnector wawi, UShop shop)

        /// <summary>
        /// Picks the connector for the database version: JtlConnector2 when the version is below
        /// MinVersion, otherwise a plain JtlConnector. A null wawi skips the version lookup and
        /// yields JtlConnector, because the version cannot be read without a connection.
        /// </summary>
        public static JtlConnector Create(DatabaseConnector wawi, UShop shop)
        {
            if (wawi != null)
            {
                // Any exception from the version lookup is swallowed, so an unreadable version
                // falls through to the JtlConnector constructed at the end instead of reaching the
                // caller.
                try
                {
                    if (TVersion.GetVersion(wawi, shop) < MinVersion)
                    {
                        return new JtlConnector2(shop);
                    }
                }
                catch { }
            }

            return new JtlConnector(shop);
        }

        #endregion public static JtlConnector Create(DatabaseConnector wawi, UShop shop)



        #region public static bool CategoryExists(DatabaseConnector wawi, UShop shop, UKategorie kategorie)

        /// <summary>
        /// Answers whether a category row with the category's WawiKatId exists. Unlike Create, the
        /// version lookup here is not wrapped in a try, so an exception from GetVersion reaches the
        /// caller.
        /// </summary>
        public static bool CategoryExists(DatabaseConnector wawi, UShop shop, UKategorie kategorie)
        {
            if (TVersion.GetVersion(wawi, shop) < MinVersion)
            {
                return JtlConnector2.CategoryExists(wawi, kategorie);
            }

            // Starts as false, so the method answers false unless the lambda finishes its query
            // and finds a row.
            Boolean ret = false;

            ExceptionUtils.DoCatched(() =>
            {
                ret = wawi.Select<TKategorie>()
                    .Where(TKategorie.Columns.ID, kategorie.WawiKatId)
                    .ExecuteFirst() != null;
            }, false);

            return ret;
        }

        #endregion public static bool CategoryExists(DatabaseConnector wawi, UShop shop, UKategorie kategorie)



        #region HasImage()

        /// <summary>
        /// Looks for a link between the picture and the article in several places and returns true
        /// at the first hit: the article's own picture link, then the parent's link for a variant,
        /// then pictures attached to the variant's property values, then every child variant,
        /// recursively.
        /// </summary>
        public static bool HasImage(DatabaseConnector wawi, UShop shop, Artikel artikel, ArtikelBild artikelBild)
        {
            if (TVersion.GetVersion(wawi, shop) < MinVersion)
            {
                return JtlConnector2.HasImage(wawi, shop, artikel, artikelBild);
            }

            // First check is a count of picture-platform rows that match both the article's WawiId
            // and the picture's WawiId; any count above zero means the picture belongs to the
            // article.
            if (wawi.AggregateFunction<TArtikelbildPlattform>().Where(TArtikelbildPlattform.Columns.Artikel, artikel.WawiId).Where(TArtikelbildPlattform.Columns.Id, artikelBild.WawiId).Count(TArtikelbildPlattform.Columns.Id).ExecuteInt64() > 0)
            {
                return true;
            }

            // The parent and property-value checks run only when the article is a variant; for a
            // plain article vako is null and the method goes straight to the child loop.
            var vako = artikel as VakoArtikel;

            if (vako != null)
            {
                if (vako.Parent != null && wawi.AggregateFunction<TArtikelbildPlattform>().Where(TArtikelbildPlattform.Columns.Artikel, vako.Parent.WawiId).Where(TArtikelbildPlattform.Columns.Id, artikelBild.WawiId).Count(TArtikelbildPlattform.Columns.Id).ExecuteInt64() > 0)
                {
                    return true;
                }

                // Property values without a Wert are skipped. Otherwise a picture stored for a
                // property value, such as a colour, counts as a picture of the variant that
                // carries that value.
                foreach (var e in vako.Eigenschaften)
                {
                    if (e.Wert != null && wawi.AggregateFunction<TEigenschaftWertPict>().Where(TEigenschaftWertPict.Columns.EigenschaftWert, e.Wert.WawiId).Where(TEigenschaftWertPict.Columns.Bild, artikelBild.WawiId).Count(TEigenschaftWertPict.Columns.ID).ExecuteInt64() > 0)
                    {
                        return true;
                    }
                }
            }

            // A parent article owns the pictures of its variants. Each child is checked through
            // its property values and then through a recursive call, which also repeats the
            // version lookup and the checks for that child's own links and children.
            foreach (var va in artikel.VakoArtikel)
            {
                foreach (var e in va.Eigenschaften)
                {
                    if (e.Wert != null && wawi.AggregateFunction<TEigenschaftWertPict>().Where(TEigenschaftWertPict.Columns.EigenschaftWert, e.Wert.WawiId).Where(TEigenschaftWertPict.Columns.Bild, artikelBild.WawiId).Count(TEigenschaftWertPict.Columns.ID).ExecuteInt64() > 0)
                    {
                        return true;
                    }
                }

                // The recursive call returns true as soon as it finds any hit, which stops the
                // outer loops. A false result moves on to the next child variant.
                if (HasImage(wawi, shop, va, artikelBild))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion HasImage()



        #region public UShop Shop { get; private set; }
        /// <summary>
        /// The constructor is protected, so instances come from Create or from a derived type. The
        /// shop set here is the one every instance method passes on to settings, lookups and error
        /// records.
        /// </summary>
        protected JtlConnector(UShop shop)
        {
            this.Shop = shop;
        }


        /// <summary>
        /// Within this class Shop is assigned only in the constructor because the setter is
        /// private; it is virtual so that a derived connector can override it.
        /// </summary>
        public virtual UShop Shop { get; private set; }

        #endregion public UShop Shop { get; private set; }



        #region public virtual String Name { get; }

        /// <summary>
        /// Fixed display name of the connector, virtual so that a derived connector can return its
        /// own.
        /// </summary>
        public virtual String Name
        {
            get
            {
                return "JTL Wawi";
            }
        }

        #endregion public virtual String Name { get; }



        #region public virtual Int64 GetArtikelCount(DatabaseConnector wawi)

        /// <summary>
        /// Counts rows whose VaterArtikel is 0, which are articles without a parent. No Aktiv
        /// filter is applied, so inactive top-level articles are counted too.
        /// </summary>
        public virtual Int64 GetArtikelCount(DatabaseConnector wawi)
        {
            return wawi.AggregateFunction<TArtikel>().Count(TArtikel.Columns.ID).Where(TArtikel.Columns.VaterArtikel, 0).ExecuteInt64();
        }

        #endregion public virtual Int64 GetArtikelCount(DatabaseConnector wawi) 



        #region public virtual List<I> GetN<D, I>(DatabaseConnector wawi) where D : NewTable.WawiTable, ITransformable<I>, new()

        /// <summary>
        /// Reads every row of table type D and converts each one to I. Rows that convert to null,
        /// or whose conversion throws ArgumentException, are left out; any other exception ends the
        /// read. For example, three rows where one yields null and one throws give a list of one.
        /// </summary>
        public virtual List<I> GetN<D, I>(DatabaseConnector wawi)
            where D : JTL.NewTable.WawiTable, ITransformable<I>, new()
        {
            List<I> ret = new List<I>();

            foreach (var val in wawi.Select<D>().Execute())
            {
                try
                {

                    // Only ArgumentException is caught around the conversion, so one bad row is
                    // skipped without ending the loop.
                    var value = val.Convert();

                    if (value != null)
                    {
                        ret.Add(value);
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            return ret;
        }

        #endregion



        #region public virtual List<I> Get<D, I>(DatabaseConnector wawi) where D : Table.WawiTable, ITransformable<I>, new()

        /// <summary>
        /// Same read-and-convert loop as GetN; the only difference is the constraint, which
        /// requires D to come from the Table namespace rather than NewTable.
        /// </summary>
        public virtual List<I> Get<D, I>(DatabaseConnector wawi)
            where D : JTL.Table.WawiTable, ITransformable<I>, new()
        {
            List<I> ret = new List<I>();

            foreach (var val in wawi.Select<D>().Execute())
            {
                try
                {

                    var value = val.Convert();

                    if (value != null)
                    {
                        ret.Add(value);
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            return ret;
        }

        #endregion



        #region public virtual List<String> GetLieferzeit(DatabaseConnector wawi, DatabaseConnector unicorn)

        /// <summary>
        /// Returns the delivery-status names for one language. It uses the language in the shop
        /// settings when that language has a positive WawiId, and the database's standard language
        /// otherwise. The result is empty when neither gives a language.
        /// </summary>
        public virtual List<String> GetLieferzeit(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            ShopSettings settings = SettingsConnector.LoadSettings(unicorn, Shop);

            Sprache s;

            // A WawiId of zero or less is treated as no language chosen in the settings.
            if (settings.Language.WawiId > 0)
            {
                s = settings.Language;
            }
            else
            {
                s = TSpracheUsed.GetStandard(wawi);
            }

            List<String> ret = new List<String>();
            // s can still be null here when GetStandard finds no standard language; no query runs
            // then and the list stays empty.
            if (s != null)
            {
                var tls = wawi.Select<TLieferStatus>().Where(TLieferStatus.Columns.Sprache, s.WawiId).Execute();
                foreach (var val in tls)
                {
                    try
                    {
                        ret.Add(val.Name);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            return ret;
        }

        #endregion

        #region public virtual void GetAllActiveArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Action<Artikel> onArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand)

        /// <summary>
        /// Streams every active top-level article (Aktiv 'Y', VaterArtikel 0) straight from the
        /// merchandise database, with no stored unicorn list involved. Each row is built with
        /// CreateArtikel and passed to onArtikel.
        /// </summary>
        public virtual void GetAllActiveArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Action<Artikel> onArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand)
        {
            var tArtikelAll = wawi.Select<TArtikel>()
                .Where(TArtikel.Columns.Aktiv, 'Y')
                .Where(TArtikel.Columns.VaterArtikel, "=", 0)
                .Execute();

            foreach (var tArtikel in tArtikelAll)
            {
                try
                {
                    // A null result from CreateArtikel is skipped quietly. onArtikel runs inside
                    // the same try, so a NotSupported or Argument exception that it throws is also
                    // logged and reported.
                    Artikel artikel = tArtikel.CreateArtikel(wawi, unicorn, Shop, supportedLanguages, supportedFeatures, maxPictures, steuerRelevantesLand);
                    if (artikel != null) { onArtikel(artikel); }
                }
                catch (NotSupportedException exNotSupported)
                {
                    // NotSupported and Argument exceptions are logged with the article number and
                    // sent to onError, and the loop goes on with the next row. Any other exception
                    // type ends the whole run.
                    Log.Warning("Artikel (" + tArtikel.ArtNr + ") not supported: " + exNotSupported.Message);
                    onError(exNotSupported);
                }
                catch (ArgumentException exInvalid)
                {
                    Log.Warning("Artikel (" + tArtikel.ArtNr + ") not valid: " + exInvalid.Message);
                    onError(exInvalid);
                }
            }
        }

        #endregion public virtual void GetAllActiveArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Action<Artikel> onArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand)

        #region public virtual void GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Boolean filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<Artikel> onArtikel, Action<Artikel> onInactiveArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand)

        /// <summary>
        /// Works through the articles stored in unicorn for this shop, reads the matching
        /// merchandise row by WawiId, and updates the stored article from it. Each article is then
        /// routed to onArtikel for an active row, or to onInactiveArtikel for an inactive or
        /// missing row.
        /// </summary>
        public virtual void GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Boolean filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<Artikel> onArtikel, Action<Artikel> onInactiveArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand)
        {
            Log.Verbose("GetArtikel()");

            List<Artikel> artikelList = null;
            // Without customArtikel, the stored list is all of the shop's articles, narrowed by
            // split and the action. With customArtikel it is only the entries that match that
            // article.
            if (customArtikel == null)
            {
                artikelList = UArtikel.GetAll(unicorn, Shop, false, split, objectAction);
            }
            else
            {
                artikelList = UArtikel.GetSpecific(unicorn, Shop, false, customArtikel);
            }

            if (artikelList == null)
            {
                Log.Verbose("artikelList was null!");
            }

            if (artikelList != null)
            {
                Int32 artikelCount = artikelList.Count;
                Log.Verbose("Found {0} artikel", artikelCount);
                for (Int32 inner = 0; inner < artikelCount; inner++)
                {
                    Artikel artikel = artikelList[inner]; // Artikel ist das, was in unicorn hinterlegt ist.

                    // Del passes the stored article on without any database lookup or
                    // update.
                    if (objectAction == ActionValue.Del)
                    {
                        try
                        {
                            onArtikel(artikel);
                        }
                        catch (ThreadInterruptedException)
                        {
                            // Thread interruption is rethrown so that a stop request is not turned
                            // into a per-article error like the exceptions handled below.
                            throw;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                            onError(e);
                        }
                    }
                    else
                    {
                        // The select is keyed by the stored article's WawiId, so the stored entry
                        // decides which merchandise row is read.
                        SelectAction<TArtikel> select =
                            wawi.Select<TArtikel>()
                                .Where(TArtikel.Columns.ID, artikel.WawiId);

                        // Mod, Add and ModQuick load inactive rows too, so the Aktiv
                        // check at the inactive branch can send them to onInactiveArtikel; other
                        // actions treat inactive rows as missing.
                        if (objectAction != ActionValue.Mod && objectAction != ActionValue.Add && objectAction != ActionValue.ModQuick)
                        {
                            select.Where(TArtikel.Columns.Aktiv, 'Y');
                        }

                        Log.Verbose("Getting tArtikel");
                        TArtikel tArtikel = select.ExecuteFirst();
                        if (tArtikel == null)
                        {
                            Log.Verbose("tArtikel was null!");
                        }

                        if (tArtikel != null)
                        {
                            try
                            {
                                Log.Verbose("updating artikel ..."); 
                                
                                // Refreshes the stored article in place from the row. A
                                // NotSupported or Argument exception thrown here skips the
                                // callbacks and goes to the UArtikel.Error records below.
                                tArtikel.UpdateArtikel(wawi, unicorn, Shop, supportedLanguages, artikel, supportedFeatures, maxPictures, steuerRelevantesLand);
                                try
                                {
                                    // A failure while reading the shop assignment is ignored, and
                                    // artikel.Shops keeps the value it had before this call.
                                    artikel.Shops = TArtikelShop.GetShops(wawi, artikel);
                                }
                                catch { }

                                Log.Verbose("... updating artikel finished!");

                                // Only these three actions can reach here with an inactive row.
                                // The onInactiveArtikel call is outside an inner try, so its
                                // NotSupported or Argument exceptions are recorded through
                                // UArtikel.Error, while other exceptions leave the method.
                                if (objectAction == ActionValue.Mod || objectAction == ActionValue.Add || objectAction == ActionValue.ModQuick)
                                {
                                    if (tArtikel.Aktiv == false)
                                    {
                                        Log.Verbose("artikel is inactive");
                                        onInactiveArtikel(artikel);


                                        continue;
                                    }
                                }

                                // Exceptions from onArtikel stay per article: they are logged and
                                // sent to onError, and they never reach the UArtikel.Error
                                // records.
                                try
                                {
                                    Log.Verbose("artikel is active");
                                    onArtikel(artikel);
                                }
                                catch (ThreadInterruptedException)
                                {
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                    onError(e);
                                }
                            }
                            catch (NotSupportedException exNotSupported)
                            {
                                Log.Warning("Artikel (" + tArtikel.ArtNr + ") not supported: " + exNotSupported.Message);
                                // The error is recorded against a new Artikel that carries only
                                // the row's Id, together with a fixed list holding -1. The
                                // caller's onError is not called on this path.
                                UArtikel.Error(unicorn, Shop, new Artikel { WawiId = tArtikel.Id }, ErrorValue.NotSupported, exNotSupported.Message, new List<Int64> { -1 });
                            }
                            catch (ArgumentException exInvalid)
                            {
                                Log.Warning("Artikel (" + tArtikel.ArtNr + ") not valid: " + exInvalid.Message);
                                UArtikel.Error(unicorn, Shop, new Artikel { WawiId = tArtikel.Id }, ErrorValue.Invalid, exInvalid.Message, new List<Int64> { -1 });
                            }
                        }
                        else // (tArtikel == null)
                        {
                            try
                            {
                                // A missing row means the article no longer exists, or, for the
                                // actions that filter on Aktiv, that it is inactive; both are
                                // reported as inactive.
                                onInactiveArtikel(artikel);
                            }
                            catch (ThreadInterruptedException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                                onError(e);
                            }
                        }
                    }
                }
            }
        }

        #endregion public virtual void GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Boolean filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<Artikel> onArtikel, Action<Artikel> onInactiveArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand)



        #region public virtual void GetVakoArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Boolean filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<VakoArtikel> onArtikel, Action<VakoArtikel> onInactiveArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand, Boolean checkAddActionNeeded)

        /// <summary>
        /// This works like GetArtikel for variants, but the parent row is read and updated before
        /// the child. A matched configurator sibling is delivered in place of the variant itself.
        /// </summary>
        public virtual void GetVakoArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, Boolean filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<VakoArtikel> onArtikel, Action<VakoArtikel> onInactiveArtikel, Action<Exception> onError, Int32 maxPictures, Land steuerRelevantesLand, Boolean checkAddActionNeeded)
        {
            Log.Verbose("GetVakoArtikel()");

            // Settings are loaded once before the loop and passed to UpdateChild for every
            // variant.
            ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, Shop);

            List<VakoArtikel> artikelList = null;
            if (customArtikel == null)
            {
                // The stored variant list comes from UVariant, with the same choice between a
                // full, split-narrowed list and the entries that match customArtikel.
                artikelList = UVariant.GetAll(unicorn, Shop, split, objectAction);
            }
            else
            {
                artikelList = UVariant.GetSpecific(unicorn, Shop, customArtikel);
            }

            if (artikelList != null)
            {
                Int32 artikelCount = artikelList.Count;
                for (Int32 inner = 0; inner < artikelCount; inner++)
                {
                    VakoArtikel vako = artikelList[inner];

                    // Del hands the stored variant on as is, without reading the
                    // merchandise database.
                    if (objectAction == ActionValue.Del)
                    {
                        try
                        {
                            onArtikel(vako);
                        }
                        catch (ThreadInterruptedException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                            onError(e);
                        }

                        continue;
                    }

                    if (checkAddActionNeeded)
                    {
                        // This variant is skipped once the add action is no longer needed.
                        if (UVariant.ActionNotNeededAnymore(unicorn, Shop, vako, ActionValue.Add))
                        {
                            Log.ReleaseVerbose("HandleVako()syncType == LazyAdd not needet anymore");
                            Log.Verbose("~HandleArtikel({0})", vako);
                            continue;
                        }
                    }

                    // The row read here belongs to the parent article, so vako.Parent must be set.
                    // Its active flag and article number stand for the variant in the checks
                    // below.
                    SelectAction<TArtikel> select = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, vako.Parent.WawiId);

                    // Mod, Add and ModQuick also load inactive rows so they can be
                    // reported through onInactiveArtikel; all other actions see only active rows
                    // and treat a missing row as inactive.
                    if (objectAction != ActionValue.Mod && objectAction != ActionValue.Add && objectAction != ActionValue.ModQuick)
                    {
                        select.Where(TArtikel.Columns.Aktiv, 'Y');
                    }

                    TArtikel tArtikel = select.ExecuteFirst();

                    if (tArtikel != null)
                    {
                        try
                        {
                            // The parent is updated first so that UpdateChild, which takes
                            // vako.Parent as well, builds the variant from a refreshed parent.
                            tArtikel.UpdateArtikel(
                                wawi,
                                unicorn,
                                Shop,
                                supportedLanguages,
                                vako.Parent,
                                supportedFeatures,
                                maxPictures,
                                steuerRelevantesLand);

                            // A new empty dictionary is passed for every variant, so nothing
                            // collected in it carries over from one variant to the next.
                            tArtikel.UpdateChild(
                                wawi,
                                unicorn,
                                Shop,
                                supportedLanguages,
                                new Dictionary<Int64, Artikel>(),
                                vako.Parent,
                                vako,
                                supportedFeatures,
                                shopSettings,
                                maxPictures,
                                steuerRelevantesLand);

                            // The variant is marked as a configurator when either it or its parent
                            // is flagged as one, and the block below runs in both cases.
                            if (vako.IsKonfiguratorartikel || (vako.Parent != null && vako.Parent.IsKonfiguratorartikel))
                            {
                                vako.IsKonfiguratorartikel = true;
                                // JTLWawi macht bei einem Konfigurator artikel aus dem Kind faktisch einen Fake Master Artikel
                                // der entscheidet ob der case zutrifft muss hier geprüft werden.
                                // sonst kommt aus dem Vako zu wenig und die von Unicorn gedachte Hierachie kann nicht umgesetzt werden.

                                if (vako.Parent != null && vako.Parent.VakoArtikel != null)
                                {
                                    // A sibling with the same VakoHash is handed out instead of
                                    // this variant, and processing then moves on to the next
                                    // variant in the list.
                                    Boolean siblingHandled = false;
                                    foreach (VakoArtikel vakoArtikel in vako.Parent.VakoArtikel)
                                    {
                                        // A sibling matches by VakoHash equality. Only the first
                                        // match in the parent's variant list is handled, because
                                        // both delivery paths leave the loop with break.
                                        if (vako.VakoHash.Equals(vakoArtikel.VakoHash))
                                        {
                                            // Every property value of the matched sibling is set
                                            // active before delivery, in the same way as the
                                            // fallback path for vako below.
                                            foreach (WertEigenschaft we in vakoArtikel.Eigenschaften)
                                            {
                                                we.Wert.Aktiv = true;
                                            }

                                            // An empty article number is filled from the parent
                                            // row's ArtNr. DoCatched wraps the assignment, so a
                                            // failure there does not stop delivery.
                                            if (!vakoArtikel.ArtikelNummer.HasContent())
                                            {
                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    vakoArtikel.ArtikelNummer = tArtikel.ArtNr;
                                                });
                                            }

                                            // For these actions an inactive parent row sends the
                                            // matched sibling to onInactiveArtikel. Like the later
                                            // inactive branch, this call is outside an inner try.
                                            if (objectAction == ActionValue.Mod || objectAction == ActionValue.Add || objectAction == ActionValue.ModQuick)
                                            {
                                                if (tArtikel.Aktiv == false)
                                                {
                                                    onInactiveArtikel(vakoArtikel);
                                                    // An inactive configurator match ends the sibling
                                                    // search; the next variant in the list follows.
                                                    siblingHandled = true;
                                                    break;
                                                }
                                            }

                                            try
                                            {
                                                onArtikel(vakoArtikel);
                                            }
                                            catch (ThreadInterruptedException)
                                            {
                                                throw;
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning(e);
                                                onError(e);
                                            }

                                            siblingHandled = true;
                                            break;
                                        }
                                    }

                                    if (siblingHandled)
                                    {
                                        continue;
                                    }
                                }

                                // The parent price is used only when the variant's price is
                                // exactly zero and the parent's is positive. For example, a
                                // variant price of 0 with a parent price of 19.99 becomes 19.99,
                                // while a parent price of 0 leaves the variant at 0.
                                if (vako.Preis == 0.0M)
                                {
                                    if (vako.Parent != null && vako.Parent.Preis > 0.0M)
                                    {
                                        vako.Preis = vako.Parent.Preis;
                                    }
                                }

                                // This runs only for configurators with no matching sibling; every
                                // property value of the variant is set active before it is
                                // delivered.
                                foreach (WertEigenschaft we in vako.Eigenschaften)
                                {
                                    we.Wert.Aktiv = true;
                                }
                            }

                            // A variant without an article number takes the parent row's ArtNr,
                            // since tArtikel here is the parent's row.
                            if (!vako.ArtikelNummer.HasContent())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    vako.ArtikelNummer = tArtikel.ArtNr;
                                });
                            }

                            // The variant's activity follows the parent row: for these actions an
                            // inactive parent sends the variant to onInactiveArtikel and skips
                            // onArtikel.
                            if (objectAction == ActionValue.Mod || objectAction == ActionValue.Add || objectAction == ActionValue.ModQuick)
                            {
                                if (tArtikel.Aktiv == false)
                                {
                                    onInactiveArtikel(vako);
                                    continue;
                                }
                            }

                            try
                            {
                                onArtikel(vako);
                            }
                            catch (ThreadInterruptedException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                                onError(e);
                            }
                        }
                        catch (NotSupportedException exNotSupported)
                        {
                            Log.Warning("Artikel (" + tArtikel.ArtNr + ") not supported: " + exNotSupported.Message);
                            // NotSupported and Argument exceptions from the updates are recorded
                            // against the parent row's Id, not against the variant.
                            UArtikel.Error(unicorn, Shop, new Artikel { WawiId = tArtikel.Id }, ErrorValue.NotSupported, exNotSupported.Message, new List<Int64> { -1 });
                        }
                        catch (ArgumentException exInvalid)
                        {
                            Log.Warning("Artikel (" + tArtikel.ArtNr + ") not valid: " + exInvalid.Message);
                            UArtikel.Error(unicorn, Shop, new Artikel { WawiId = tArtikel.Id }, ErrorValue.Invalid, exInvalid.Message, new List<Int64> { -1 });
                        }
                    }
                    else
                    {
                        try
                        {
                            // A missing parent row, or one filtered out as inactive, reports the
                            // variant as inactive.
                            onInactiveArtikel(vako);
                        }
                        catch (ThreadInterruptedException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                            onError(e);
                        }
                    }
                }
            }
        }



        #endregion



        /// <summary>
        /// Pages through articles that match query and builds each with CreateMinimumArtikel
        /// instead of the full article build. It returns the paging state from the call below.
        /// </summary>
        public virtual Paging<Artikel> GetMinimumArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, Paging<Artikel> paging, String query, Action<Artikel> onArtikel, Int32 maxCount, Land steuerRelevantesLand, List<Features> supportedFeatures)
        {
            // A fixed set of four languages is used here, not a list chosen by the caller.
            List<Sprache> supportedLanguages = new List<Sprache>() { Sprache.Deutsch, Sprache.Englisch, Sprache.Franzoesisch, Sprache.Spanisch };

            // Passes no split and filterUnreleased false, and hands TArtikel.CreateMinimumArtikel
            // as the factory for each article, together with the caller's paging, query, callback
            // and maxCount.
            return GetArtikel(
                wawi,
                unicorn,
                supportedLanguages,
                supportedFeatures,
                filterUnreleased: false,
                split: null,
                paging: paging,
                query: query,
                onArtikel: onArtikel,
                maxCount: maxCount,
                steuerRelevantesLand: steuerRelevantesLand,
                createArtikel: TArtikel.CreateMinimumArtikel);
        }
    }
}
