/*
 * Handles the MeinPaket side of variation articles, categories, queued uploads and orders, using
 * the connector's shared settings `re`, `access`, `AllowedAttributes` and the `asyncTasks` queue.
 * Variation properties are renamed through `re.VakoNameMapping`, matched by similarity score to an
 * allowed attribute, and their values are checked against that attribute's type. Deletion either
 * sends a delete upload or hides articles by repricing them. `Finish` drains queued uploads by
 * polling each request's status and handing the finished result to its handler. Order import
 * merges open and, optionally, all orders within a window around today, and cancellations come
 * from the same order download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket
{
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Returns false as soon as one property cannot be resolved, yet properties handled earlier
        /// in the loop stay renamed and re-valued. A name is looked up first in a trimmed,
        /// lower-cased copy of the mapping, then as given, trimmed, and trimmed and lower-cased. It
        /// is then fuzzy-matched to an allowed attribute and must not collide with a name already
        /// used. For example, "Farbe" and " farbe" that resolve to the same attribute make the
        /// second one fail.
        /// </summary>
        private bool CorrectValues(VakoArtikel vako)
        {
            var intComparer = new MyStringComparer { IgnoreCase = true };
            var alteNamen = new List<string>();

            // Mapping keys are trimmed and lower-cased, and on a collision after that
            // normalisation the first entry wins. Blank keys are skipped.
            var correctMapping = new Dictionary<string, string>();
            foreach (var vakoNameMapping in re.VakoNameMapping)
            {
                if (vakoNameMapping.Key.HasContent(true))
                {
                    var key = vakoNameMapping.Key.Trim().ToLower();
                    if (!correctMapping.ContainsKey(key))
                    {
                        correctMapping.Add(key, vakoNameMapping.Value);
                    }
                }
            }

            foreach (var eigenschaft in vako.Eigenschaften)
            {
                // A property without a name cannot be matched, so the whole article is rejected.
                if (!eigenschaft.Name.HasContent())
                {
                    return false;
                }
                
                var messageCorrectProperty = eigenschaft.Name.Trim().ToLower();
                var mappedValue = string.Empty;
                if (correctMapping.ContainsKey(messageCorrectProperty))
                {
                    mappedValue = correctMapping[messageCorrectProperty];
                }

                if (!mappedValue.HasContent())
                {
                    mappedValue = re.VakoNameMapping.Get(eigenschaft.Name, string.Empty);
                }

                if (!mappedValue.HasContent())
                {
                    mappedValue = re.VakoNameMapping.Get(eigenschaft.Name.Trim(), string.Empty);
                }
                if (!mappedValue.HasContent())
                {
                    mappedValue = re.VakoNameMapping.Get(eigenschaft.Name.Trim().ToLower(), string.Empty);
                }

                if (mappedValue.HasContent())
                {
                    eigenschaft.Name = mappedValue;
                }

                var correctPropertyName = CorrectProperty(intComparer, eigenschaft.Name);
                if (correctPropertyName == null)
                {
                    return false;
                }

                // Two properties resolving to the same allowed attribute would send a duplicate
                // attribute, so this is treated as failure.
                if (alteNamen.Contains(correctPropertyName))
                {
                    return false;
                }
                alteNamen.Add(correctPropertyName);
                
                eigenschaft.Name = correctPropertyName;
                // Values go through the same mapping table, with the value itself as the key and
                // as the fallback, so unmapped values pass through unchanged.
                eigenschaft.Wert.Wert = re.VakoNameMapping.Get(eigenschaft.Wert.Wert, eigenschaft.Wert.Wert) ?? eigenschaft.Wert.Wert;
                
                var correctedValue = CorrectValue(intComparer, correctPropertyName, eigenschaft.Wert.Wert);
                if (correctedValue == null)
                {
                    return false;
                }
                eigenschaft.Wert.Wert = correctedValue;
            }    
            
            return true;
        }

        private string CorrectProperty(MyStringComparer comparer, string name)
        {
            // Scores every allowed attribute name against the given name with the case-insensitive
            // comparer; `GetMatch` then picks the best one.
            var scores = AllowedAttributes.Keys.Select(property => new Tuple<string, float>(property, comparer.IsEqual(name, property))).ToList();
            return GetMatch(scores);
        }

        /// <summary>
        /// `property` always comes from `CorrectProperty`, so it is a key of `AllowedAttributes`
        /// and the indexer cannot miss. Only `Number` attributes are checked: an int-parsable value
        /// is kept as is, otherwise its extracted digits are used if they parse as int. Anything
        /// else, including a digit run too long for int, yields null. All other types return the
        /// value untouched.
        /// </summary>
        private string CorrectValue(MyStringComparer comparer, string property, string wert)
        {
            switch (AllowedAttributes[property])
            {
                case ValueType.Number:
                    int number;
                    if (int.TryParse(wert, out number))
                    {
                        return wert;
                    }
                    
                    var digitsOnly = TextUtils.ExtractDigitsToString(wert);
                    if (digitsOnly.HasContent() && int.TryParse(digitsOnly, out number))
                    {
                        return digitsOnly;
                    }

                    break;
                default:
                    return wert;
            }

            return null;
        }

        /// <summary>
        /// The comparison swaps its arguments, so the list is sorted by descending score. The top
        /// entry wins only if its score exceeds 0.33. With scores 0.9 and 0.2, the 0.9 name is
        /// returned; with all scores at or below 0.33, or an empty list, the result is null.
        /// `List.Sort` is not stable, so among tied top scores the winner is not fixed.
        /// </summary>
        private string GetMatch(List<Tuple<string, float>> scores)
        {
            scores.Sort(new Comparison<Tuple<string, float>>((b, a) => a.Item2.CompareTo(b.Item2)));
            if (scores.Count > 0 && scores.First().Item2 > 0.33)
            {
                var match = scores.First();
                if (match.Item2 > 0.33)
                {
                    return match.Item1;
                }
            }
            return null;
        }

        /// <summary>
        /// Only entries with a real marketplace id (ShopId not blank, not "-1" or "(-1)", WawiId
        /// not -1) are deleted. The others are completed at once as successful with a null result,
        /// since there is nothing on the marketplace to remove.
        /// </summary>
        public void DeleteVako(Draderel.Common.Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList, bool retry)
        {
            var localDelete = new List<ResultTask<VakoArtikel>>();
            foreach (var vakoArtikelTask in vakoArtikelList)
            {
                if (vakoArtikelTask.Item.ShopId.HasContent() && !vakoArtikelTask.Item.ShopId.Trim().Equals("-1") && !vakoArtikelTask.Item.ShopId.Trim().Equals("(-1)") && vakoArtikelTask.Item.WawiId != -1)
                {
                    localDelete.Add(vakoArtikelTask);
                    ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) zur Löschliste hinzugefügt", vakoArtikelTask.Item.Name, vakoArtikelTask.Item.WawiId), false, Log.LogLevel.Error);
                }
                else
                {
                    ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) hatte keine ShopId oder ShopId war -1 oder (-1)", vakoArtikelTask.Item.Name, vakoArtikelTask.Item.WawiId), false, Log.LogLevel.Error);
                    vakoArtikelTask.OnSuccess(null);
                }
            }

            // With `HideInsteadDelete` the articles stay listed but get stock 0 and a price of
            // 999999/100.0M = 9999.99. This is pushed through `SetVakoArtikelQuick`, reusing each
            // entry's original success and error callbacks.
            if (!meinPaketShopSettings.HideInsteadDelete)
            {
                // `retry` is passed to the upload request here; the override below always passes
                // true.
                var request = new UploadRequest(access, UploadType.Del, marketplaceSettings, this, retry);
                request.Delete(artikel, localDelete);
                ExecuteSyncTask<UploadResponse>(request, true);
            }
            else
            {
                var setTask = new List<ResultTask<VakoArtikel>>();
                foreach (var resultTask in localDelete)
                {
                    resultTask.Item.LagerbestandWawi = 0;
                    resultTask.Item.FinalPreis = 999999/100.0M;
                    setTask.Add(new ResultTask<VakoArtikel>(resultTask.Item, resultTask.OnSuccess, resultTask.OnError));
                }

                SetVakoArtikelQuick(artikel, setTask);
            }
        }

        /// <summary>
        /// Same filtering and delete-or-hide logic as the overload above, with the delete upload
        /// always created with retry set to true.
        /// </summary>
        public override void DeleteVako(Draderel.Common.Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
            var localDelete = new List<ResultTask<VakoArtikel>>();
            foreach (var vakoArtikelTask in vakoArtikelList)
            {
                if (vakoArtikelTask.Item.ShopId.HasContent() && !vakoArtikelTask.Item.ShopId.Trim().Equals("-1") && !vakoArtikelTask.Item.ShopId.Trim().Equals("(-1)") && vakoArtikelTask.Item.WawiId != -1)
                {
                    localDelete.Add(vakoArtikelTask);
                    ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) zur Löschliste hinzugefügt", vakoArtikelTask.Item.Name, vakoArtikelTask.Item.WawiId), false, Log.LogLevel.Error);
                }
                else
                {
                    ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) hatte keine ShopId oder ShopId war -1 oder (-1)", vakoArtikelTask.Item.Name, vakoArtikelTask.Item.WawiId), false, Log.LogLevel.Error);
                    vakoArtikelTask.OnSuccess(null);
                }
            }

            if (!meinPaketShopSettings.HideInsteadDelete)
            {
                var request = new UploadRequest(access, UploadType.Del, marketplaceSettings, this, true);
                request.Delete(artikel, localDelete);
                ExecuteSyncTask<UploadResponse>(request, true);
            }
            else
            {
                var setTask = new List<ResultTask<VakoArtikel>>();
                foreach (var resultTask in localDelete)
                {
                    resultTask.Item.LagerbestandWawi = 0;
                    resultTask.Item.FinalPreis = 999999 / 100.0M;
                    setTask.Add(new ResultTask<VakoArtikel>(resultTask.Item, resultTask.OnSuccess, resultTask.OnError));
                }

                SetVakoArtikelQuick(artikel, setTask);
            }
        }

        /// <summary>
        /// Adding and updating categories both go through the same Set upload.
        /// </summary>
        public override void AddKategorie(List<ResultTask<Kategorie>> kategorien)
        {
            SetKategorie(kategorien);
        }

        public override void SetKategorie(List<ResultTask<Kategorie>> kategorieList)
        {
            var request = new UploadRequest(access, UploadType.Set, marketplaceSettings, this, true);
            request.Add(kategorieList);
            ExecuteSyncTask<UploadResponse>(request, true);
        }

        /// <summary>
        /// Downloads the "shop" category list in one synchronous call and passes each category to
        /// `onKategorie` in list order.
        /// </summary>
        public override void GetKategorie(Action<Kategorie> onKategorie, bool reverse)
        {
            var kategorieRequest = new DownloadRequest(access, "shop");
            var wawiShopCategories = ExecuteSync<DownloadResponse>(kategorieRequest, false).GetKategorien();
            wawiShopCategories.ForEach(onKategorie);
        }

        public override void DeleteKategorie(List<ResultTask<Kategorie>> kategorieList)
        {
            var request = new UploadRequest(access, UploadType.Del, marketplaceSettings, this, true);
            request.Delete(kategorieList);
            ExecuteSyncTask<UploadResponse>(request, true);
        }

        /// <summary>
        /// Blocks until every queued asynchronous upload has finished. Iterating over a `ToList`
        /// snapshot allows finished entries to be removed from `asyncTasks` inside the loop. Each
        /// finished response is handled with the shop, removed from the queue and followed by
        /// `Flush`.
        /// </summary>
        public override void Finish()
        {
            while (asyncTasks.Count > 0)
            {
                foreach (var asyncTask in asyncTasks.ToList())
                {
                    var uploadResponse = CheckState(asyncTask.Key);
                    if (uploadResponse != null)
                    {
                        asyncTask.Value.Handle(uploadResponse, Shop);
                        asyncTasks.Remove(asyncTask.Key);
                        Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Makes two calls. The first (`Add` with true) asks for the request's status. Only when
        /// that status is "finished" (trimmed, any case) is the second call (`Add` with false) made
        /// to fetch the actual upload result. A null return means the request is still pending.
        /// </summary>
        private UploadResponse CheckState(string requestId)
        {
            var overalStatusRequest = new AsyncStatusRequest(re.Access.To<MeinPaketAccess>());
            overalStatusRequest.Add(requestId, true);
            var response = ExecuteSync<AsyncStatusResponse>(overalStatusRequest, false);
            var status = response.GetRequestStatus();
            if (status.HasContent() && status.ToLower().Trim().Equals("finished"))
            {
                var overalStatusResultRequest = new AsyncStatusRequest(re.Access.To<MeinPaketAccess>());
                overalStatusResultRequest.Add(requestId, false);
                return ExecuteSync<UploadResponse>(overalStatusResultRequest, false);
            }
            return null;
        }

        public override List<Bestellung> Bestellungen
        {
            get
            {
                // The window runs from today minus `BestellungZeitraum` days to today plus the
                // same number. For example, 14 gives today-14 to today+14.
                var ordersImport = re.BestellungArt == ShopSettings.BestellungArtEnum.Alle;
                var importPeriode = (int) re.BestellungZeitraum;
                var request = new OrdersRequest(access);
                request.Add
                (true, true, DateTime.Today.AddDays(-importPeriode), DateTime.Today.AddDays(importPeriode), "Open");
                var orders = ExecuteSync<OrdersResponse>(request, false).GetBestellungen(unicorn, Shop, wawi, SupportedLanguages.ToList(), SupportedFeatures.ToList(), re, false);

                // Open orders are marked Offen, and they count as paid when `ZahlungUebernehmen`
                // is set.
                foreach (var order in orders)
                {
                    order.BestellStatus = Status.Offen;
                    if (re.ZahlungUebernehmen)
                    {
                        order.Bezahlt = true;
                    }
                }

                // When all orders are to be imported, orders from the "All" download whose ShopId
                // is not already in the open list are added as Abgeschlossen and unpaid. This
                // keeps open orders from being duplicated.
                if (ordersImport)
                {
                    var requestAll = new OrdersRequest(access);
                    requestAll.Add(true, true, DateTime.Today.AddDays(-importPeriode), DateTime.Today.AddDays(importPeriode), "All");
                    foreach (var bestellung in ExecuteSync<OrdersResponse>(requestAll, false).GetBestellungen(unicorn, Shop, wawi, SupportedLanguages.ToList(), SupportedFeatures.ToList(), re, false))
                    {
                        if (orders.All(p => p.ShopId != bestellung.ShopId))
                        {
                            bestellung.BestellStatus = Status.Abgeschlossen;
                            bestellung.Bezahlt = false;
                            orders.Add(bestellung);
                        }
                    }
                }

                // Orders carrying a cancellation are left out here; `GetStorno` reports those.
                return orders.Where(bestellung => bestellung.Storno == null).ToList();
            }
        }

        public override void SetVersendet(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> infos)
        {
            var request = new NotificationRequest(access);
            // Lookup passed to the notification request: fetches details for one order id (last
            // argument true) and returns the first order found, or none.
            Func<string, Option<Bestellung>> orderRequest = orderId =>
            {
                var orderDetailsRequest = new OrdersRequest(access);
                orderDetailsRequest.Add(true, true, orderId);
                Log.Verbose("Try get order details for order {0}", orderId);
                var bestellungen = ExecuteSync<OrdersResponse>(orderDetailsRequest, false).GetBestellungen(unicorn, Shop, wawi, SupportedLanguages.ToList(), SupportedFeatures.ToList(), re, true);
                Log.Verbose("Fount {0} orders for orderId {1}", bestellungen.Count, orderId);
                return Option<Bestellung>.First(bestellungen);
            };
            request.Add(infos, orderRequest);
            ExecuteSyncTask<NotificationResponse>(request, true);
        }

        /// <summary>
        /// Uses the same "All" download over today minus and plus `days`, and returns the `Storno`
        /// objects of orders that have one.
        /// </summary>
        public override List<Storno> GetStorno(int days)
        {
            var request = new OrdersRequest(access);
            request.Add(true, true, DateTime.Today.AddDays(-days), DateTime.Today.AddDays(days), "All");
            var stornos = ExecuteSync<OrdersResponse>(request, false).GetBestellungen(unicorn, Shop, wawi, SupportedLanguages.ToList(), SupportedFeatures.ToList(), re, false).Where(bestellung => bestellung.Storno != null);
            return stornos.Select(bestellung => bestellung.Storno).ToList();
        }
    }
}
