/*
 * Removes articles from the MeinPaket marketplace. Each task is first filtered on its shop ID and
 * WawiId, and tasks without a usable shop ID are completed at once. The remaining tasks are either
 * sent together in one delete upload request, or, when the shop settings ask to hide instead of
 * delete, given zero stock and a fixed price and passed to SetArtikelQuick.
 */
using System.Collections.Generic;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;
using Artikel = Draderel.Common.Artikel;

namespace Draderel.Marketplace.MeinPaket
{
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        override public void DeleteArtikel(List<ResultTask<Artikel>> artikelList)
        {
            var deleteArtikelTasks = new List<ResultTask<Artikel>>();
            foreach (var artikelTask in artikelList)
            {
                // ShopId must have text and, once trimmed, differ from "-1" and "(-1)", and WawiId
                // must be positive; for example, ShopId " -1 " fails after trimming.
                if(TextUtils.HasContent(artikelTask.Item.ShopId) && !artikelTask.Item.ShopId.Trim().Equals("-1") && !artikelTask.Item.ShopId.Trim().Equals("(-1)") && artikelTask.Item.WawiId > 0)
                {
                    deleteArtikelTasks.Add(artikelTask);
                    ExceptionUtils.DoCatched(() => { Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) zur Löschliste hinzugefügt", artikelTask.Item.Name, artikelTask.Item.WawiId); });
                }
                else
                {
                    ExceptionUtils.DoCatched(() => { Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) hatte keine ShopId oder ShopId war -1 oder (-1)", artikelTask.Item.Name, artikelTask.Item.WawiId); });
                    // Skipped tasks are completed here with a null result, so they reach neither
                    // path below.
                    artikelTask.OnSuccess(null);
                }
            }
            if (!meinPaketShopSettings.HideInsteadDelete)
            {
                // All qualifying tasks go into this single request, which is executed
                // synchronously, even when the list is empty.
                UploadRequest deleteRequest = new UploadRequest(access, UploadType.Del, marketplaceSettings, this, true);
                deleteRequest.Delete(deleteArtikelTasks);
                this.ExecuteSyncTask<UploadResponse>(deleteRequest, true);
            }
            else
            {
                var hideArtikelTasks = new List<ResultTask<Artikel>>();
                foreach (var deleteArtikelTask in deleteArtikelTasks)
                {
                    deleteArtikelTask.Item.LagerbestandWawi = 0;
                    deleteArtikelTask.Item.FinalPreis = 9999.99M;
                    // Each item is wrapped in a new task with the original OnSuccess and OnError
                    // callbacks, so results still report through them.
                    hideArtikelTasks.Add(new ResultTask<Artikel>(deleteArtikelTask.Item, deleteArtikelTask.OnSuccess, deleteArtikelTask.OnError));
                }
                this.SetArtikelQuick(hideArtikelTasks);
            }
        }
    }
}
