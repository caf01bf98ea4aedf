/*
 * Reads the draderel_vArtikelQuick change view and turns each listed article into a quick-update
 * entry whose priority depends on the article's current stock.
 */
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.Views
{
    public class VArtikelQuick : VChangeCache
    {
        public override string TableName => "draderel_vArtikelQuick";

        /// <summary>
        /// Replaces the recorded action with a priority: stock at or below QuickPrioLimit becomes
        /// ModQuickPrio, anything else ModQuick.
        /// </summary>
        public static Dictionary<Common.Artikel, ActionValue> GetAll(DatabaseConnector wawi)
        {
            Dictionary<Common.Artikel, ActionValue> vChangeCaches = GetAll<VArtikelQuick, Common.Artikel>(wawi);
            Dictionary<Common.Artikel, ActionValue> result = new Dictionary<Common.Artikel, ActionValue>();

            foreach (KeyValuePair<Common.Artikel, ActionValue> keyValuePair in vChangeCaches)
            {
                // The key is a new article carrying only the WawiId; the status read from the view
                // is dropped and replaced by the priority below.
                Common.Artikel artikel = new Common.Artikel {WawiId = keyValuePair.Key.WawiId};
                // Stays 99 if the stock lookup inside DoCatched does not assign a value; the
                // priority then depends on how 99 compares with QuickPrioLimit.
                decimal bestand = 99;
                ExceptionUtils.DoCatched(() => bestand = VLagerbestandEx.GetLagerbestand(wawi, artikel));
                ExceptionUtils.DoCatched(() => result.Add(artikel, bestand <= Common.Artikel.QuickPrioLimit ? ActionValue.ModQuickPrio : ActionValue.ModQuick));
            }

            return result;
        }
    }
}
