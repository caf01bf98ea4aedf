/*
 * Undoes a partly written order import by deleting each record whose id was stored in a rollup
 * dictionary, keyed either by a table type name or by a fixed string. RollUp checks every known
 * key and, for each one present, deletes that row. Most rows are deleted through
 * DatabaseConnector.Delete with a table object that carries only the id, while order positions and
 * the order itself go through the Procedures.Wawi delete helpers. Payment records go first, then
 * order positions, order attributes and the order, then the customer's addresses, account data,
 * attributes and finally the customer. An order rollup entry is logged at the end when an order
 * object is passed.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Utils;
using Draderel.Common.Logging;
using Draderel.Wawi.JTL.Table;
using TAdresse = Draderel.Wawi.JTL.NewTable.TAdresse;
using TBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using TBestellungEckDaten = Draderel.Wawi.JTL.NewTable.TBestellungEckDaten;
using TInetzahlungsinfo = Draderel.Wawi.JTL.NewTable.TInetzahlungsinfo;
using TKontodaten = Draderel.Wawi.JTL.NewTable.TKontodaten;
using TKunde = Draderel.Wawi.JTL.NewTable.TKunde;
using TLieferadresse = Draderel.Wawi.JTL.NewTable.TLieferadresse;
using TRechnungsadresse = Draderel.Wawi.JTL.NewTable.TRechnungsadresse;
using TZahlung = Draderel.Wawi.JTL.NewTable.TZahlung;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector
    {
        /// <summary>
        /// Keys must match the strings used when the ids were recorded. nameof yields the simple
        /// name, so nameof(TKunde) is the key "TKunde". Missing keys are skipped, so a dictionary
        /// holding only {"TZahlung": 42} deletes just the payment row with Id 42.
        /// </summary>
        private void RollUp(DatabaseConnector wawi, Dictionary<string, long> rollupDic, Bestellung bestellung)
        {
            // A null or empty dictionary returns before any logging, so no rows are deleted and no
            // TLog entry is written, even when bestellung is set.
            if (rollupDic == null || rollupDic.Count == 0)
                return;

            Log.Info("Start rollup process");

            #region Zahlung

            // Convert.ToInt32 narrows the stored long, and a value above int.MaxValue throws
            // OverflowException. Because the conversion sits inside the lambda, that exception is
            // raised within the DoCatched call, not before it.
            if (rollupDic.ContainsKey(nameof(TBestellungEckDaten)))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungEckDaten
                { Id = Convert.ToInt32(rollupDic[nameof(TBestellungEckDaten)]) }).Execute());

            if (rollupDic.ContainsKey(nameof(TInetzahlungsinfo)))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TInetzahlungsinfo
                { Id = rollupDic[nameof(TInetzahlungsinfo)] }).Execute());

            if (rollupDic.ContainsKey(nameof(TZahlung)))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TZahlung { Id = rollupDic[nameof(TZahlung)] }).Execute());
            #endregion Zahlung
            #region Bestellung
            // Shipping and coupon positions are stored under separate string keys and are removed
            // through the BestellposLoeschen helper, which takes the raw id, rather than through a
            // table Delete.
            if (rollupDic.ContainsKey("TBestellposVersand"))
                ExceptionUtils.DoCatched(() => Draderel.Wawi.JTL.Procedures.Wawi.BestellposLoeschen(wawi, rollupDic["TBestellposVersand"]));

            if (rollupDic.ContainsKey("TBestellposCoupon"))
                ExceptionUtils.DoCatched(() => Draderel.Wawi.JTL.Procedures.Wawi.BestellposLoeschen(wawi, rollupDic["TBestellposCoupon"]));

            if (rollupDic.ContainsKey(nameof(TBestellungAttribute)))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic[nameof(TBestellungAttribute)] }).Execute());

            // Several order attributes share the TBestellungAttribute type, so each one needs its
            // own key for its row id to be recorded and deleted separately.
            if (rollupDic.ContainsKey("TBestellungAttributeOriginalReMail"))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic["TBestellungAttributeOriginalReMail"] }).Execute());

            if (rollupDic.ContainsKey("TBestellungAttributeOriginalLiMail"))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic["TBestellungAttributeOriginalLiMail"] }).Execute());

            if (rollupDic.ContainsKey("TBestellungAttributeOriginalAdresse"))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic["TBestellungAttributeOriginalAdresse"] }).Execute());

            if (rollupDic.ContainsKey("TBestellungAttributAddressChanges"))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic["TBestellungAttributAddressChanges"] }).Execute());

            if (rollupDic.ContainsKey("TBestellungAttributOriginalWaehrung"))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic["TBestellungAttributOriginalWaehrung"] }).Execute());

            if (rollupDic.ContainsKey("TBestellungAttributOriginalGesamtkosten"))
                ExceptionUtils.DoCatched(() => wawi.Delete(new TBestellungAttribute
                { Id = rollupDic["TBestellungAttributOriginalGesamtkosten"] }).Execute());

            // The order is removed through BestellungLoeschen only after its positions and
            // attributes have been handled above.
            if (rollupDic.ContainsKey(nameof(TBestellung)))
                ExceptionUtils.DoCatched(() => Draderel.Wawi.JTL.Procedures.Wawi.BestellungLoeschen(wawi,
                       rollupDic[nameof(TBestellung)]));
            #endregion Bestellung
            #region Kunde
            if (rollupDic.ContainsKey(nameof(TLieferadresse)))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TLieferadresse { Id = rollupDic[nameof(TLieferadresse)] }).Execute());
            if (rollupDic.ContainsKey(nameof(TAdresse)))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TAdresse { Id = rollupDic[nameof(TAdresse)] }).Execute());
            if (rollupDic.ContainsKey(nameof(TRechnungsadresse)))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TRechnungsadresse { Id = rollupDic[nameof(TRechnungsadresse)] }).Execute());
            if (rollupDic.ContainsKey(nameof(TKontodaten)))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TKontodaten { Id = rollupDic[nameof(TKontodaten)] }).Execute());
            // The marketplace attribute and the generic customer attribute are distinct rows
            // stored under separate keys, so both are deleted if both were recorded.
            if (rollupDic.ContainsKey("TKundenAttributMarktplatz"))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TKundenAttribut { Id = rollupDic["TKundenAttributMarktplatz"] }).Execute());


            if (rollupDic.ContainsKey(nameof(TKundenAttribut)))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TKundenAttribut { Id = rollupDic[nameof(TKundenAttribut)] }).Execute());
            // The customer comes last in the sequence, after its addresses, account data and
            // attributes.
            if (rollupDic.ContainsKey(nameof(TKunde)))
                ExceptionUtils.DoCatched(() => wawi.Delete(
                    new TKunde { Id = rollupDic[nameof(TKunde)] }).Execute());
            #endregion Kunde
            Log.Info("Finished rollup process");

            // The order log entry is written after all deletions. It is skipped when bestellung is
            // null, though the deletions above have still run.
            if (bestellung != null)
                TLog.OrderRollup(wawi, bestellung);
        }
    }
}
