/*
 * Turns the connector's per-item marketplace calls into queued batches. Each public override takes
 * one article, category, variant, image, attribute, link or order update with its success and
 * error callbacks, and adds it to a batch object instead of acting on it at once. Each batch is
 * built in the constructor with a size and a handler method that takes a list of ResultTask items;
 * keyed batches also pass the owning article, or article and variant pair, and most handlers are
 * empty virtual methods a derived plugin overrides. Deletes of articles, variants and categories
 * first pass private filter methods that report suppressed items as errors, and variant operations
 * may be redirected onto the article path. Flush runs the base flush and then flushes every batch
 * in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Marketplace
{
    /// <summary>
    /// Base-Class for all Marketplace-Plugins.
    /// Contains all methodens asyncron and in batches
    /// </summary>
    public abstract class BatchMarketplaceConnector : MarketplaceConnector
    {
        #region Constructor and private fields

        /// <summary>
        /// Batches of single items with their callbacks; the constructor binds each one to the list
        /// handler of the same operation, so the handler receives List&lt;ResultTask&lt;T&gt;&gt;.
        /// </summary>
        private readonly BatchList<Artikel> addArtikelBatch;
        private readonly BatchList<Artikel> setArtikelBatch;
        private readonly BatchList<Artikel> setArtikelQuickBatch;
        private readonly BatchList<Artikel> deleteArtikelBatch;
        private readonly BatchList<Kategorie> addKategorieBatch;
        private readonly BatchList<Kategorie> setKategorieBatch;
        private readonly BatchList<Kategorie> deleteKategorieBatch;
        /// <summary>
        /// Keyed batches: each queued item is stored with a parent key, and the bound handler takes
        /// that key together with a list of tasks, so a derived plugin sees one article and the
        /// items under it.
        /// </summary>
        private readonly BatchDictionaryList<Artikel, Artikel> addCrosssellingBatch;
        private readonly BatchDictionaryList<Artikel, Artikel> deleteCrosssellingBatch;
        private readonly BatchDictionaryList<Artikel, ArtikelAttribut> addAttributBatch;
        private readonly BatchDictionaryList<Artikel, ArtikelAttribut> setAttributBatch;
        private readonly BatchDictionaryList<Artikel, ArtikelAttribut> deleteAttributBatch;
        private readonly BatchDictionaryList<Artikel, Kategorie> addKategorieLinkBatch;
        private readonly BatchDictionaryList<Artikel, Kategorie> deleteKategorieLinkBatch;
        private readonly BatchDictionaryList<Artikel, ArtikelBild> addArtikelBildBatch;
        private readonly BatchDictionaryList<Artikel, ArtikelBild> setArtikelBildBatch;
        private readonly BatchDictionaryList<Artikel, ArtikelBild> deleteArtikelBildBatch;
        /// <summary>
        /// Variant images need both the parent article and the variant, so the key is a Tuple of
        /// the two; the constructor lambdas split it again before calling the three-argument
        /// handlers.
        /// </summary>
        private readonly BatchDictionaryList<Tuple<Artikel, VakoArtikel>, ArtikelBild> addVakoBildBatch;
        private readonly BatchDictionaryList<Tuple<Artikel, VakoArtikel>, ArtikelBild> setVakoBildBatch;
        private readonly BatchDictionaryList<Tuple<Artikel, VakoArtikel>, ArtikelBild> deleteVakoBildBatch;
        private readonly BatchDictionaryList<Artikel, VakoArtikel> addVakoArtikelBatch;
        private readonly BatchDictionaryList<Artikel, VakoArtikel> setVakoArtikelBatch;
        private readonly BatchDictionaryList<Artikel, VakoArtikel> deleteVakoArtikelBatch;
        /// <summary>
        /// Shipping uses the three-type-argument BatchList, so its success callback carries a
        /// VersandInfo instead of a string, and its handler gets ResultTask items with the same
        /// three type arguments.
        /// </summary>
        private readonly BatchList<BestellVersandInfo, VersandInfo, List<ItemError>> setVersandBatch;
        private readonly BatchList<BestellungsInfo> setBezahltBatch;
        private readonly BatchList<Storno> setStornoBatch;

        /// <summary>
        /// Binds every batch to its handler. BatchSize is a virtual property read here, during
        /// base-class construction, so an override runs before the derived class's own constructor
        /// body and must not depend on fields that body sets.
        /// </summary>
        protected BatchMarketplaceConnector(UShop shop, string name, params Features[] supportedFeatures)
            : base(shop, name, supportedFeatures)
        {
            addArtikelBatch = new BatchList<Artikel>(BatchSize, AddArtikel);
            setArtikelBatch = new BatchList<Artikel>(BatchSize, SetArtikel);
            setArtikelQuickBatch = new BatchList<Artikel>(BatchSize, SetArtikelQuick);
            // Article deletes are bound to CheckDeleteArtikel rather than straight to
            // DeleteArtikel, so suppressed articles are filtered out before a derived plugin sees
            // them.
            deleteArtikelBatch = new BatchList<Artikel>(BatchSize, CheckDeleteArtikel);
            // The only batch built with a fixed size of 1 instead of BatchSize, so overriding
            // BatchSize does not change it.
            addKategorieBatch = new BatchList<Kategorie>(1, AddKategorie);
            setKategorieBatch = new BatchList<Kategorie>(BatchSize, SetKategorie);
            // Category deletes get the same suppression filtering through CheckDeleteKategorie.
            deleteKategorieBatch = new BatchList<Kategorie>(BatchSize, CheckDeleteKategorie);
            addArtikelBildBatch = new BatchDictionaryList<Artikel, ArtikelBild>(BatchSize, AddArtikelBild);
            setArtikelBildBatch = new BatchDictionaryList<Artikel, ArtikelBild>(BatchSize, SetArtikelBild);
            deleteArtikelBildBatch = new BatchDictionaryList<Artikel, ArtikelBild>(BatchSize, DeleteArtikelBild);
            // The lambda unpacks the Tuple key into article and variant for the list overload of
            // AddVakoBild; the set and delete batches below do the same.
            addVakoBildBatch = new BatchDictionaryList<Tuple<Artikel, VakoArtikel>, ArtikelBild>(BatchSize,
                                                                                                 (tuple,
                                                                                                  artikelbild
                                                                                                  ) =>
                AddVakoBild(tuple.Item1, tuple.Item2, artikelbild));
            setVakoBildBatch = new BatchDictionaryList<Tuple<Artikel, VakoArtikel>, ArtikelBild>(BatchSize,
                                                                                                 (tuple,
                                                                                                  artikelbild
                                                                                                  ) =>
                SetVakoBild(tuple.Item1, tuple.Item2, artikelbild));
            deleteVakoBildBatch = new BatchDictionaryList<Tuple<Artikel, VakoArtikel>, ArtikelBild>(BatchSize,
                                                                                                    (tuple,
                                                                                                     artikelbild
                                                                                                     ) =>
                DeleteVakoBild(tuple.Item1, tuple.Item2, artikelbild));
            addCrosssellingBatch = new BatchDictionaryList<Artikel, Artikel>(BatchSize, AddCrossselling);
            deleteCrosssellingBatch = new BatchDictionaryList<Artikel, Artikel>(BatchSize, DeleteCrossselling);
            addAttributBatch = new BatchDictionaryList<Artikel, ArtikelAttribut>(BatchSize, AddArtikelAttribut);
            setAttributBatch = new BatchDictionaryList<Artikel, ArtikelAttribut>(BatchSize, SetArtikelAttribut);
            deleteAttributBatch = new BatchDictionaryList<Artikel, ArtikelAttribut>(BatchSize, DeleteArtikelAttribut);
            addKategorieLinkBatch = new BatchDictionaryList<Artikel, Kategorie>(BatchSize, AddKategorieLink);
            deleteKategorieLinkBatch = new BatchDictionaryList<Artikel, Kategorie>(BatchSize, DeleteKategorieLink);
            addVakoArtikelBatch = new BatchDictionaryList<Artikel, VakoArtikel>(BatchSize, AddVako);
            setVakoArtikelBatch = new BatchDictionaryList<Artikel, VakoArtikel>(BatchSize, SetVako);
            // Variant deletes go through CheckDeleteVako, which filters out suppressed variants
            // and ones whose delete is no longer needed.
            deleteVakoArtikelBatch = new BatchDictionaryList<Artikel, VakoArtikel>(BatchSize, CheckDeleteVako);
            // The shipping handler matches the three-type-argument batch, so SetVersendet(List)
            // receives tasks whose success value is a VersandInfo.
            setVersandBatch = new BatchList<BestellVersandInfo, VersandInfo, List<ItemError>>(BatchSize, SetVersendet);
            setBezahltBatch = new BatchList<BestellungsInfo>(BatchSize, SetBezahlt);
            setStornoBatch = new BatchList<Storno>(BatchSize, SetStorno);
        }

        #endregion

        /// <summary>
        /// Size given to every batch but the category add batch; 10 unless a derived plugin
        /// overrides it. In this class it is read only in the constructor, so a value that changes
        /// later does not affect batches already built.
        /// </summary>
        protected virtual int BatchSize
        {
            get { return 10; }
        }

        /// <summary>
        /// Calls base.Flush first, then each batch in turn: articles, categories, cross-selling,
        /// attributes, category links, article images, variant images, variants, and last the order
        /// batches. The calls run one after another, so reordering them changes the order in which
        /// derived handlers get the items still queued.
        /// </summary>
        public override void Flush()
        {
            base.Flush();
            // Artikel
            addArtikelBatch.Flush();
            setArtikelBatch.Flush();
            setArtikelQuickBatch.Flush();
            deleteArtikelBatch.Flush();
            addKategorieBatch.Flush();
            setKategorieBatch.Flush();
            deleteKategorieBatch.Flush();
            addCrosssellingBatch.Flush();
            deleteCrosssellingBatch.Flush();
            addAttributBatch.Flush();
            setAttributBatch.Flush();
            deleteAttributBatch.Flush();
            addKategorieLinkBatch.Flush();
            deleteKategorieLinkBatch.Flush();
            addArtikelBildBatch.Flush();
            setArtikelBildBatch.Flush();
            deleteArtikelBildBatch.Flush();
            addVakoBildBatch.Flush();
            setVakoBildBatch.Flush();
            deleteVakoBildBatch.Flush();
            addVakoArtikelBatch.Flush();
            setVakoArtikelBatch.Flush();
            deleteVakoArtikelBatch.Flush();
            // Order
            setVersandBatch.Flush();
            setBezahltBatch.Flush();
            setStornoBatch.Flush();
        }
        #region Article

        #region Add

        /// <summary>
        /// Marks the article through UArtikel.InProgress before queuing it; the callbacks travel
        /// with it in the batch and are not called here.
        /// </summary>
        public override void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            UArtikel.InProgress(unicorn, Shop, artikel);
            addArtikelBatch.Add(artikel, onSuccess, onError);
        }

        /// <summary>
        /// Add handler, empty by default; a derived plugin overrides it to process the list and
        /// report through each task's callbacks.
        /// </summary>
        public virtual void AddArtikel(List<ResultTask<Artikel>> artikelList)
        {
        }

        #endregion

        #region Set

        /// <summary>
        /// Same pattern as AddArtikel: mark in progress, then queue with the callbacks.
        /// </summary>
        public override void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            UArtikel.InProgress(unicorn, Shop, artikel);
            setArtikelBatch.Add(artikel, onSuccess, onError);
        }

        /// <summary>
        /// Set handler, empty by default.
        /// </summary>
        public virtual void SetArtikel(List<ResultTask<Artikel>> artikelList)
        {
        }

        /// <summary>
        /// Quick updates get their own batch, so they reach SetArtikelQuick(List) and never mix
        /// with full updates in SetArtikel(List).
        /// </summary>
        public override void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            UArtikel.InProgress(unicorn, Shop, artikel);
            setArtikelQuickBatch.Add(artikel, onSuccess, onError);
        }

        /// <summary>
        /// Quick-update handler, empty by default.
        /// </summary>
        public virtual void SetArtikelQuick(List<ResultTask<Artikel>> artikelList)
        {
        }

        #endregion

        #region Delete

        /// <summary>
        /// Marks the article in progress like the other article operations, but the queued delete
        /// later passes through CheckDeleteArtikel before any handler sees it.
        /// </summary>
        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            UArtikel.InProgress(unicorn, Shop, artikel);
            deleteArtikelBatch.Add(artikel, onSuccess, onError);
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns null for any input; a derived plugin must override it to return an article.
        /// </summary>
        public override Artikel GetArtikel(Artikel artikel)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Splits a delete batch by UArtikel.IsSuppressed, which GroupBy evaluates once per task,
        /// giving at most two groups. Suppressed tasks each get the ArticleWasSuppressed error
        /// list; the rest go together in one DeleteArtikel(List) call. Example: of 10 queued
        /// deletes with 3 suppressed, three error callbacks fire and DeleteArtikel receives one
        /// list of 7. With none suppressed there is one group and one call; an empty list makes no
        /// call.
        /// </summary>
        private void CheckDeleteArtikel(List<ResultTask<Artikel>> artikelList)
        {
            foreach (var g in artikelList.GroupBy(a => UArtikel.IsSuppressed(unicorn, Shop, a.Item))
                                         .Select(
                                                 g =>
                                                 new
                                                 {
                                                     suppressed = g.Key,
                                                     tasks = g.ToList()
                                                 }))
            {
                if (g.suppressed)
                {
                    g.tasks.ForEach(task => task.OnError(ItemError.Artikel.Allgemeines.ArticleWasSuppressed.ToList()));
                }
                else
                {
                    DeleteArtikel(g.tasks);
                }
            }
        }

        /// <summary>
        /// Receives only articles that CheckDeleteArtikel found not suppressed.
        /// </summary>
        public virtual void DeleteArtikel(List<ResultTask<Artikel>> artikelList)
        {
        }

        #region Crossselling

        #region Add

        /// <summary>
        /// Queued with the source article as key, so the handler receives one article and the list
        /// of its cross-selling partners.
        /// </summary>
        public override void AddCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess,
                                             Action<List<ItemError>> onError)
        {
            addCrosssellingBatch.Add(artikel, crossArtikel, onSuccess, onError);
        }

        /// <summary>
        /// Handler for added cross-selling partners of one article, empty by default.
        /// </summary>
        public virtual void AddCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList)
        {
        }

        #endregion

        #region Delete

        /// <summary>
        /// Removal uses its own keyed batch, flushed after the add batch.
        /// </summary>
        public override void DeleteCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess,
                                                Action<List<ItemError>> onError)
        {
            deleteCrosssellingBatch.Add(artikel, crossArtikel, onSuccess, onError);
        }

        public virtual void DeleteCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList)
        {
        }

        #endregion

        #endregion

        #region Attribut

        #region Add

        /// <summary>
        /// Attribute add, set and delete only queue under the article key; unlike article and
        /// variant operations they call no InProgress marker.
        /// </summary>
        public override void AddArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess,
                                                Action<List<ItemError>> onError)
        {
            addAttributBatch.Add(artikel, artikelAttribut, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one article's added attributes, empty by default.
        /// </summary>
        public virtual void AddArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
        {
        }

        #endregion

        #region Set

        public override void SetArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess,
                                                Action<List<ItemError>> onError)
        {
            setAttributBatch.Add(artikel, artikelAttribut, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one article's changed attributes, empty by default.
        /// </summary>
        public virtual void SetArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
        {
        }

        #endregion

        #region Delete

        public override void DeleteArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess,
                                                   Action<List<ItemError>> onError)
        {
            deleteAttributBatch.Add(artikel, artikelAttribut, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one article's removed attributes, empty by default.
        /// </summary>
        public virtual void DeleteArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
        {
        }

        #endregion

        #endregion

        #region Varianten

        #region Add

        /// <summary>
        /// Queues a variant add under its parent article, or redirects it to the article path.
        /// </summary>
        public override void AddVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess,
                                     Action<List<ItemError>> onError)
        {
            // Read before UVariant.InProgress below; keep that order if InProgress changes the
            // state this check reads.
            bool notNeededAnymore = UVariant.ActionNotNeededAnymore(unicorn, Shop, vakoArtikel, ActionValue.Add);

            UVariant.InProgress(unicorn, Shop, vakoArtikel);
            // Example: a plugin with EmulatedVako but re.ForceEmulatedVakos false skips this
            // branch and uses the variant batch; with NativeVako the flag does not matter. On this
            // path the variant is queued as an article through AddArtikel, so UArtikel.InProgress
            // marks it as well and the not-needed result is ignored.
            if (Supports(Features.NativeVako) || (Supports(Features.EmulatedVako) && re.ForceEmulatedVakos))
            {
                // Called with the parent article, not the variant, before the variant is queued.
                UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);
                AddArtikel(vakoArtikel, onSuccess, onError);
                return;
            }
            // Returns after a log line without calling onSuccess or onError, so the caller gets no
            // callback for this variant.
            if (notNeededAnymore)
            {
                Log.ReleaseVerbose("AddVako not needet anymore");
                return;
            }
            addVakoArtikelBatch.Add(artikel, vakoArtikel, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one parent article's new variants, empty by default.
        /// </summary>
        public virtual void AddVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
        }

        #endregion

        #region Set

        /// <summary>
        /// Same routing as AddVako, but without a not-needed check: off the article path every set
        /// is queued.
        /// </summary>
        public override void SetVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess,
                                     Action<List<ItemError>> onError)
        {
            UVariant.InProgress(unicorn, Shop, vakoArtikel);
            if (Supports(Features.NativeVako) || (Supports(Features.EmulatedVako) && re.ForceEmulatedVakos))
            {
                UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);
                SetArtikel(vakoArtikel, onSuccess, onError);
                return;
            }
            setVakoArtikelBatch.Add(artikel, vakoArtikel, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one parent article's changed variants, empty by default.
        /// </summary>
        public virtual void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
        }

        #endregion

        #region Delete

        public override void DeleteVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess,
                                        Action<List<ItemError>> onError)
        {
            // As in AddVako, read before InProgress is called.
            bool notNeededAnymore = UVariant.ActionNotNeededAnymore(unicorn, Shop, vakoArtikel, ActionValue.Del);
            UVariant.InProgress(unicorn, Shop, vakoArtikel);

            // On the article path the delete goes to DeleteArtikel and later through
            // CheckDeleteArtikel; unlike add and set, no category update is made first.
            if (Supports(Features.NativeVako) || (Supports(Features.EmulatedVako) && re.ForceEmulatedVakos))
            {
                DeleteArtikel(vakoArtikel, onSuccess, onError);
                return;
            }
            // Reached only off the article path; a delete that is no longer needed is logged and
            // dropped with no callback.
            if (notNeededAnymore)
            {
                Log.ReleaseVerbose("DeleteVako not needet anymore");
                return;
            }
            deleteVakoArtikelBatch.Add(artikel, vakoArtikel, onSuccess, onError);
        }

        /// <summary>
        /// Groups by UVariant.IsSuppressed, then checks each task again at flush time: a task whose
        /// delete is no longer needed is skipped with no callback, a suppressed one gets the
        /// VariantWasSuppressed error, and the rest are collected. Example: tasks A (not needed), B
        /// (suppressed), C and D give one error callback for B, nothing for A, and DeleteVako
        /// receives C and D.
        /// </summary>
        private void CheckDeleteVako(Artikel artikel, List<ResultTask<VakoArtikel>> artikelList)
        {
            foreach (var g in artikelList.GroupBy(a => UVariant.IsSuppressed(unicorn, Shop, a.Item))
                                         .Select(
                                                 g =>
                                                 new
                                                 {
                                                     suppressed = g.Key,
                                                     tasks = g.ToList()
                                                 }))
            {
                List<ResultTask<VakoArtikel>> notDeleted = new List<ResultTask<VakoArtikel>>();
                foreach (var task in g.tasks)
                {
                    if (UVariant.ActionNotNeededAnymore(unicorn, Shop, task.Item, ActionValue.Del))
                    {
                        continue;
                    }
                    if (UVariant.IsSuppressed(unicorn, Shop, task.Item))
                    {
                        task.OnError(ItemError.Artikel.Varianten.VariantWasSuppressed.ToList());
                    }
                    else
                    {
                        notDeleted.Add(task);
                    }
                }
                // Each group makes its own call, and only when something is left to delete.
                if (notDeleted.Count > 0)
                {
                    DeleteVako(artikel, notDeleted);
                }
            }
        }

        /// <summary>
        /// Receives variants that passed CheckDeleteVako, all under one parent article key.
        /// </summary>
        public virtual void DeleteVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
        }

        #endregion

        #endregion

        #region Images

        #region Add

        /// <summary>
        /// Image operations only queue the image under its article; no progress marker or
        /// suppression check applies.
        /// </summary>
        public override void AddArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess,
                                            Action<List<ItemError>> onError)
        {
            addArtikelBildBatch.Add(artikel, artikelBild, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one article's added images, empty by default.
        /// </summary>
        public virtual void AddArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
        }

        #endregion

        #region Set

        public override void SetArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess,
                                            Action<List<ItemError>> onError)
        {
            setArtikelBildBatch.Add(artikel, artikelBild, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one article's replaced images, empty by default.
        /// </summary>
        public virtual void SetArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
        }

        #endregion

        #region Delete

        public override void DeleteArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess,
                                               Action<List<ItemError>> onError)
        {
            deleteArtikelBildBatch.Add(artikel, artikelBild, onSuccess, onError);
        }

        /// <summary>
        /// Handler for one article's removed images, empty by default.
        /// </summary>
        public virtual void DeleteArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
        }

        #endregion

        #region Varianten

        #region Add

        /// <summary>
        /// Builds a new Tuple of article and variant as the batch key for the variant image.
        /// </summary>
        public override void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild,
                                         Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            addVakoBildBatch.Add(new Tuple<Artikel, VakoArtikel>(artikel, vakoArtikel), artikelBild, onSuccess, onError);
        }

        /// <summary>
        /// Receives the article and variant split from the key, with that variant's image tasks.
        /// </summary>
        public virtual void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
        }

        #endregion

        #region Set

        public override void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild,
                                         Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            setVakoBildBatch.Add(new Tuple<Artikel, VakoArtikel>(artikel, vakoArtikel), artikelBild, onSuccess, onError);
        }

        /// <summary>
        /// Handler for changed variant images, empty by default.
        /// </summary>
        public virtual void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
        }

        #endregion

        #region Delete

        public override void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild,
                                            Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            deleteVakoBildBatch.Add(new Tuple<Artikel, VakoArtikel>(artikel, vakoArtikel), artikelBild, onSuccess,
                                    onError);
        }

        /// <summary>
        /// Handler for removed variant images, empty by default.
        /// </summary>
        public virtual void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Categories

        #region Add

        /// <summary>
        /// Queued into the size-1 batch, unlike the set and delete category operations.
        /// </summary>
        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            addKategorieBatch.Add(kategorie, onSuccess, onError);
        }

        /// <summary>
        /// Category add handler, empty by default.
        /// </summary>
        public virtual void AddKategorie(List<ResultTask<Kategorie>> kategorien)
        {
        }

        #endregion

        #region Set

        public override void SetKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            setKategorieBatch.Add(kategorie, onSuccess, onError);
        }

        /// <summary>
        /// Category set handler, empty by default.
        /// </summary>
        public virtual void SetKategorie(List<ResultTask<Kategorie>> kategorien)
        {
        }

        #endregion

        #region Delete

        public override void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            deleteKategorieBatch.Add(kategorie, onSuccess, onError);
        }

        /// <summary>
        /// Same split as CheckDeleteArtikel, but by UKategorie.IsSuppressed: suppressed categories
        /// each get the CategoryWasSuppressed error and the rest go as one list to
        /// DeleteKategorie(List).
        /// </summary>
        private void CheckDeleteKategorie(List<ResultTask<Kategorie>> artikelList)
        {
            foreach (var g in artikelList.GroupBy(a => UKategorie.IsSuppressed(unicorn, Shop, a.Item))
                                         .Select(
                                                 g =>
                                                 new
                                                 {
                                                     suppressed = g.Key,
                                                     tasks = g.ToList()
                                                 }))
            {
                if (g.suppressed)
                {
                    g.tasks.ForEach(task => task.OnError(ItemError.Kategorien.CategoryWasSuppressed.ToList()));
                }
                else
                {
                    DeleteKategorie(g.tasks);
                }
            }
        }

        /// <summary>
        /// Receives only categories found not suppressed.
        /// </summary>
        public virtual void DeleteKategorie(List<ResultTask<Kategorie>> kategorien)
        {
        }

        #endregion

        #region Linking

        #region Add

        /// <summary>
        /// Links are keyed by article, so the handler receives one article and the categories to
        /// link it to.
        /// </summary>
        public override void AddKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess,
                                              Action<List<ItemError>> onError)
        {
            addKategorieLinkBatch.Add(artikel, kategorie, onSuccess, onError);
        }

        /// <summary>
        /// Link handler, empty by default.
        /// </summary>
        public virtual void AddKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorien)
        {
        }

        #endregion

        #region Delete

        public override void DeleteKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess,
                                                 Action<List<ItemError>> onError)
        {
            deleteKategorieLinkBatch.Add(artikel, kategorie, onSuccess, onError);
        }

        /// <summary>
        /// Unlink handler, empty by default.
        /// </summary>
        public virtual void DeleteKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorien)
        {
        }

        #endregion

        #endregion

        #endregion

        #region Orders

        #region Set

        /// <summary>
        /// The success callback reports a VersandInfo rather than a string.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            setVersandBatch.Add(info, onSuccess, onError);
        }

        /// <summary>
        /// Handler for shipping updates, empty by default; each task's success value is a
        /// VersandInfo.
        /// </summary>
        public virtual void SetVersendet(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> infos)
        {
        }

        /// <summary>
        /// Paid updates are queued without any status marker.
        /// </summary>
        public override void SetBezahlt(BestellungsInfo info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            setBezahltBatch.Add(info, onSuccess, onError);
        }

        /// <summary>
        /// Handler for paid updates, empty by default.
        /// </summary>
        public virtual void SetBezahlt(List<ResultTask<BestellungsInfo>> infos)
        {
        }

        /// <summary>
        /// Cancellations are queued the same way as the other order updates.
        /// </summary>
        public override void SetStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            setStornoBatch.Add(info, onSuccess, onError);
        }

        /// <summary>
        /// Handler for cancellations, empty by default.
        /// </summary>
        public virtual void SetStorno(List<ResultTask<Storno>> infos)
        {
        }

        #endregion

        #endregion
    }
}
