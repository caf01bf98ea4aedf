/*
 * Undoes a partly written order import by deleting the rows whose ids were collected in a
 * dictionary, one table at a time. RollUp reads fixed string keys from that dictionary and sends a
 * delete by id for each key that is present. Every delete is built, executed and passed to
 * ExceptionUtils.DoCatched separately, so the steps do not depend on one another. The delete order
 * is fixed by the sequence of blocks, not by the order of the dictionary's entries.
 */
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using TAdresse = Draderel.Wawi.JTL.Table.TAdresse;
using TBestellpos = Draderel.Wawi.JTL.Table.TBestellpos;
using TBestellung = Draderel.Wawi.JTL.Table.TBestellung;
using TBestellungEckDaten = Draderel.Wawi.JTL.Table.TBestellungEckDaten;
using TInetzahlungsinfo = Draderel.Wawi.JTL.Table.TInetzahlungsinfo;
using TKontodaten = Draderel.Wawi.JTL.Table.TKontodaten;
using TKunde = Draderel.Wawi.JTL.Table.TKunde;
using TLieferadresse = Draderel.Wawi.JTL.Table.TLieferadresse;
using TRechnungsadresse = Draderel.Wawi.JTL.Table.TRechnungsadresse;
using TZahlung = Draderel.Wawi.JTL.Table.TZahlung;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector2 : JtlConnector
    {
        /// <summary>
        /// wawi is the connection every delete runs on. rollupDic maps a step name to the id of the
        /// row to remove. For example, {"TZahlung": 42, "TKunde": 7} deletes the TZahlung row with
        /// id 42 and then the TKunde row with id 7, and every other block is skipped.
        /// </summary>
        private void RollUp(DatabaseConnector wawi, Dictionary<string, long> rollupDic)
        {
            // A null or empty dictionary means there is nothing to undo, so the method returns
            // before writing either log line.
            if (rollupDic == null || rollupDic.Count == 0)
            {
                return;
            }

            Log.Info("Start rollup process");
            // Keys must match these literals exactly, including case. A key spelled any other way
            // is never read, and its row stays in place.
            if (rollupDic.ContainsKey("TBestellungEckDaten"))
            {
                // The lambda both creates the delete and calls Execute, so building and running it
                // both happen inside DoCatched. The arguments false and Log.LogLevel.Verbose are
                // the same for every step.
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungEckDaten()
                {
                    Id = rollupDic["TBestellungEckDaten"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TInetzahlungsinfo"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TInetzahlungsinfo()
                {
                    Id = rollupDic["TInetzahlungsinfo"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TZahlung"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TZahlung()
                {
                    Id = rollupDic["TZahlung"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // Two separate keys point at rows of the same TBestellpos table, so an order can have
            // both its shipping and its coupon position removed by id.
            if (rollupDic.ContainsKey("TBestellposVersand"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellpos()
                {
                    Id = rollupDic["TBestellposVersand"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TBestellposCoupon"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellpos()
                {
                    Id = rollupDic["TBestellposCoupon"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // Five keys map to rows of TBestellungAttribute, and each is deleted on its own id.
            // All of these deletes come before the delete of TBestellung itself.
            if (rollupDic.ContainsKey("TBestellungAttribute"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute()
                {
                    Id = rollupDic["TBestellungAttribute"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TBestellungAttributeOriginalReMail"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute()
                {
                    Id = rollupDic["TBestellungAttributeOriginalReMail"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TBestellungAttributeOriginalLiMail"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute()
                {
                    Id = rollupDic["TBestellungAttributeOriginalLiMail"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TBestellungAttributeOriginalAdresse"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute()
                {
                    Id = rollupDic["TBestellungAttributeOriginalAdresse"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TBestellungAttributAddressChanges"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute()
                {
                    Id = rollupDic["TBestellungAttributAddressChanges"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // The order row is deleted only after its payment data, positions and attributes. The
            // address, bank and customer rows are deleted after it.
            if (rollupDic.ContainsKey("TBestellung"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellung()
                {
                    Id = rollupDic["TBestellung"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // TLieferadresse, TAdresse and TRechnungsadresse are each deleted by their own key, so
            // any subset of them may be present.
            if (rollupDic.ContainsKey("TLieferadresse"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TLieferadresse()
                {
                    Id = rollupDic["TLieferadresse"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TAdresse"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TAdresse()
                {
                    Id = rollupDic["TAdresse"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TRechnungsadresse"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TRechnungsadresse()
                {
                    Id = rollupDic["TRechnungsadresse"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TKontodaten"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TKontodaten()
                {
                    Id = rollupDic["TKontodaten"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // Two keys delete rows of TKundenAttribut. Both deletes run before the TKunde delete
            // that follows.
            if (rollupDic.ContainsKey("TKundenAttributMarktplatz"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TKundenAttribut
                {
                    Id = rollupDic["TKundenAttributMarktplatz"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            if (rollupDic.ContainsKey("TKundenAttribut"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TKundenAttribut
                {
                    Id = rollupDic["TKundenAttribut"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // The customer row is the last delete, so each record collected for the import that
            // comes from the order and customer side has already been attempted by this point.
            if (rollupDic.ContainsKey("TKunde"))
            {
                ExceptionUtils.DoCatched(() => wawi.Delete(new TKunde()
                {
                    Id = rollupDic["TKunde"]
                }).Execute(), false, Log.LogLevel.Verbose);
            }
            // This line is reached whenever the dictionary was not empty, whether or not any key
            // matched.
            Log.Info("Finished rollup process");
        }
    }
}
