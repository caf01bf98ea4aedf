/*
 * Maps the tArtikelShop table, which links an article (kArtikel) to a shop (kShop) with the flags
 * cInet, cDelInet, nAktion and nInBearbeitung, and offers static helpers built on the
 * DatabaseConnector query builder. AddArtikelToShop and the two Reschedule methods write rows with
 * cInet 'Y' and nAktion 1. GetQuick and GetFull read one shop's rows into queues keyed by Artikel,
 * split by whether nAktion is in QuickActions. SetFinish passes processed ids to
 * Wawi.FinishArtikel in chunks. The bulk add methods first clear the target shop and then call
 * AddArtikelToShop for each chosen article, reporting progress through a callback.
 */
namespace Draderel.Wawi.JTL.NewTable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Common;
    using Common.Database;
    using Common.Interface;
    using Common.Logging;
    using Common.Utils;
    using Table = Draderel.Wawi.JTL.Table;
    using Utils;
    using Wawi.JTL.Procedures;

    /// <seealso cref="Draderel.Common.Database.WawiTable" />
    public sealed class TArtikelShop : WawiTable
    {
        /// <summary>
        /// An enumeration of Columns.
        /// </summary>
        public enum Columns
        {
            /// <summary>
            /// DimColumnArtikelShopartikel
            /// </summary>
            Artikel,
            /// <summary>
            /// DimColumnArtikelShopshop
            /// </summary>
            Shop,
            /// <summary>
            /// DimColumnArtikelShopinet
            /// </summary>
            Inet,
            /// <summary>
            /// DimColumnArtikelShopdelinet
            /// </summary>
            DelInet,
            /// <summary>
            /// DimColumnArtikelShopaktion
            /// </summary>
            Aktion,
            /// <summary>
            /// DimColumnArtikelShopinbearbeitung
            /// </summary>
            InBearbeitung
        }

        /// <summary>
        /// The Chunksize.
        /// </summary>
        public const int Chunksize = 50;

        /// <summary>
        /// The MaximumSelectSize.
        /// </summary>
        private const int MaximumSelectSize = 500;

        /// <summary>
        /// The QuickActions.
        /// </summary>
        private static readonly int[] QuickActions = { 2, 4, 6 };

        /// <summary>
        /// Initializes a new instance of the <see cref="TArtikelShop" /> class.
        /// </summary>
        public TArtikelShop()
                : base(typeof(Columns))
        {
        }

        /// <summary>
        /// Gets the TableName.
        /// </summary>
        public override string TableName
        {
            get { return "tArtikelShop"; }
        }

        /// <summary>
        /// Gets a value indicating whether HasId.
        /// </summary>
        public override bool HasId
        {
            // Reports that the table has no id column of its own; the helpers below address a
            // single row by kShop together with kArtikel instead.
            get { return false; }
        }

        /// <summary>
        /// Gets or Sets cDelInet.
        /// </summary>
        public string DelInet
        {
            // The cast passes null through, but it throws InvalidCastException if the stored value
            // is not a string.
            get { return (string)this[3]; }
            set { this[3] = value; }
        }

        /// <summary>
        /// Gets or Sets kArtikel.
        /// </summary>
        public int Artikel
        {
            get { return this.GetInt32(0); }
            set { this[0] = value; }
        }

        /// <summary>
        /// Gets or Sets kShop.
        /// </summary>
        public int Shop
        {
            get { return this.GetInt32(1); }
            set { this[1] = value; }
        }

        /// <summary>
        /// Gets or Sets cInet.
        /// </summary>
        public string Inet
        {
            get { return (string)this[2]; }
            set { this[2] = value; }
        }

        /// <summary>
        /// Gets or Sets nAktion.
        /// </summary>
        public int Aktion
        {
            get { return this.GetInt32(4); }
            set { this[4] = value; }
        }

        /// <summary>
        /// Gets or Sets nInBearbeitung.
        /// </summary>
        public bool InBearbeitung
        {
            // Unboxing with (bool) requires the stored value to be a boxed bool; null or any other
            // type throws.
            get { return (bool)this[5]; }
            set { this[5] = value; }
        }

        /// <summary>
        /// Registers the columns.
        /// </summary>
        protected override void RegisterColumns()
        {
            // The indexes registered here must match the order of the Columns members and the
            // indexers the properties use. For example, Columns.DelInet is position 3, is
            // registered as cDelInet and is read by DelInet through this[3].
            this.RegisterColumn(0, "kArtikel");
            this.RegisterColumn(1, "kShop");
            this.RegisterColumn(2, "cInet");
            this.RegisterColumn(3, "cDelInet");
            this.RegisterColumn(4, "nAktion");
            this.RegisterColumn(5, "nInBearbeitung");
        }

        /// <summary>
        /// GetShops.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="artikel">The Artikel.</param>
        /// <returns>The List of WawiShop.</returns>
        public static List<WawiShop> GetShops(DatabaseConnector wawi, Artikel artikel)
        {
            var result = new List<WawiShop>();
            // The three WhereRaw fragments open and close one parenthesised OR group, so a row
            // matches when its cDelInet is 'N', a single space or empty. Removing or reordering a
            // fragment leaves the parenthesis unbalanced.
            var artikelshops = wawi.Select<TArtikelShop>()
                                   .Where(Columns.Artikel, artikel.WawiId)
                                   .WhereRaw("AND (", Columns.DelInet, " = 'N'")
                                   .WhereRaw("OR", Columns.DelInet, " = ' '")
                                   .WhereRaw("OR", Columns.DelInet, " = '')")
                                   .Execute();

            foreach (var artikelShop in artikelshops)
            {
                var wawiShop = new WawiShop(artikelShop.Shop);
                result.Add(wawiShop);
            }

            // The fallback runs only when the first query found nothing and the id is negative. It
            // repeats the same query with the sign flipped, so an id of -42 is looked up as 42. A
            // positive id gets no second query, and the result is an empty list, never null.
            if (result.Count == 0 && artikel.WawiId < 0)
            {
                artikelshops = wawi.Select<TArtikelShop>()
                                   .Where(Columns.Artikel, artikel.WawiId * -1)
                                   .WhereRaw("AND (", Columns.DelInet, " = 'N'")
                                   .WhereRaw("OR", Columns.DelInet, " = ' '")
                                   .WhereRaw("OR", Columns.DelInet, " = '')")
                                   .Execute();

                foreach (var artikelShop in artikelshops)
                {
                    var wawiShop = new WawiShop(artikelShop.Shop);
                    result.Add(wawiShop);
                }
            }

            return result;
        }

        /// <summary>
        /// GetUntrackedArtikel.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <returns>The List of Artikel.</returns>
        public static List<Artikel> GetUntrackedArtikel(DatabaseConnector wawi, WawiShop wawiShop)
        {
            var result = new List<Artikel>();
            try
            {
                // A negative shop id skips the query, so the caller gets an empty list.
                if (wawiShop.WawiId >= 0)
                {
                    // Only rows whose nAktion is 0 are returned. The null-conditional ForEach
                    // leaves the list empty when Execute yields null.
                    wawi.Select<TArtikelShop>()
                        .Where(Columns.Shop, wawiShop.WawiId)
                        .Where(Columns.Aktion, 0)
                        .Execute()
                        ?.ForEach(
                                 artikelShop =>
                                 {
                                     result.Add(new Artikel { WawiId = artikelShop.Artikel });
                                 });
                }
            }
            catch (Exception e)
            {
                // A failure is logged, and the caller receives whatever entries were collected
                // before it.
                Log.Warning(e);
            }

            return result;
        }

        /// <summary>
        /// GetQuick.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <returns>The Dictionary(Of Artikel, ActionValue).</returns>
        public static Dictionary<Artikel, ActionValue> GetQuick(DatabaseConnector wawi, WawiShop wawiShop)
        {
            var result = new Dictionary<Artikel, ActionValue>();

            try
            {
                if (wawiShop.WawiId >= 0)
                {
                    // The query reads at most MaximumSelectSize (500) rows with cInet 'Y' whose
                    // nAktion is one of QuickActions (2, 4 or 6). Rows with other nAktion values
                    // go to GetFull.
                    var artikelshops = wawi.Select<TArtikelShop>()
                                           .Top(MaximumSelectSize)
                                           .Where(Columns.Shop, wawiShop.WawiId)
                                           .Where(Columns.Inet, "Y")
                                           .WhereOr(Columns.Aktion, QuickActions)
                                           .Execute();

                    // ReSharper disable once UseNullPropagation
                    if (artikelshops != null)
                    {
                        foreach (var artikelshop in artikelshops)
                        {
                            var artikel = new Artikel
                            {
                                WawiId = artikelshop.Artikel
                            };

                            // The TArtikel lookup finds a row only when that article has a
                            // VaterArtikel greater than 0. Only then does the queued Artikel get a
                            // Parent; otherwise parent stays null.
                            TArtikel parent = null;
                            ExceptionUtils.DoCatched(
                                                     () =>
                                                     {
                                                         parent = wawi.Select<TArtikel>()
                                                                      .Where(TArtikel.Columns.ID, artikel.WawiId)
                                                                      .Where(
                                                                             TArtikel.Columns.VaterArtikel,
                                                                             ">",
                                                                             0)
                                                                      .ExecuteFirst();
                                                     }, useOwnTransaction: false);

                            if (parent != null)
                            {
                                artikel.Parent = new Artikel
                                {
                                    WawiId = parent.VaterArtikel
                                };
                            }

                            // The stock level starts at 99 and keeps that value if
                            // VLagerbestandEx.GetLagerbestand fails inside DoCatched.
                            var bestand = new decimal(99);
                            ExceptionUtils.DoCatched(
                                                     () =>
                                                     {
                                                         bestand = VLagerbestandEx.GetLagerbestand(wawi, artikel);
                                                     }, useOwnTransaction: false);

                            // A stock level at or below Common.Artikel.QuickPrioLimit yields
                            // ModQuickPrio, and any higher level yields ModQuick. Dictionary.Add
                            // throws on a key that is already present, and the call is wrapped in
                            // DoCatched like the lookups above.
                            ExceptionUtils.DoCatched(
                                                     () => { result.Add(artikel,
                                                                        bestand <= (decimal)Common.Artikel.QuickPrioLimit
                                                                                ? ActionValue.ModQuickPrio
                                                                                : ActionValue.ModQuick); },
                                                     useOwnTransaction: false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            return result;
        }

        /// <summary>
        /// GetArtikelCount.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <returns>The Int64.</returns>
        public static long GetArtikelCount(DatabaseConnector wawi, WawiShop wawiShop)
        {
            // For a negative shop id the method returns the fixed value 1000 without querying.
            // Otherwise it counts every row of the shop, regardless of cInet, cDelInet or nAktion.
            var result = 1000L;
            if (wawiShop.WawiId >= 0)
            {
                result = wawi.AggregateFunction<TArtikelShop>()
                             .Count()
                             .Where(Columns.Shop, wawiShop.WawiId)
                             .ExecuteInt64();
            }

            return result;
        }

        /// <summary>
        /// Gets the Full.
        /// </summary>
        /// <param name="wawi">The wawi.</param>
        /// <param name="wawiShop">The shop id.</param>
        /// <returns>The result.</returns>
        public static Dictionary<Artikel, ActionValue> GetFull(DatabaseConnector wawi, WawiShop wawiShop)
        {
            // Builds the full queue: rows of the shop with cInet 'Y' whose nAktion is none of
            // QuickActions. Every entry gets Mod.
            var result = new Dictionary<Artikel, ActionValue>();

            if (wawiShop.WawiId >= 0)
            {
                try
                {
                    var action = wawi.Select<TArtikelShop>()
                                     .Where(Columns.Shop, wawiShop.WawiId)
                                     .Where(Columns.Inet, "Y");

                    // Each quick action adds its own "!=" condition, so rows with nAktion 2, 4 or
                    // 6 are excluded. The return values of these Where calls and of Top are not
                    // reassigned, so the query relies on the builder being changed in place.
                    foreach (var qid in QuickActions)
                    {
                        action.Where(Columns.Aktion, "!=", qid);
                    }

                    action.Top(MaximumSelectSize);

                    var artikelshops = action.Execute();

                    // ReSharper disable once UseNullPropagation
                    if (artikelshops != null)
                    {
                        foreach (var artikelshop in artikelshops)
                        {
                            // This is the same parent lookup as in GetQuick: only an article with
                            // a VaterArtikel greater than 0 gets a Parent. Both branches enter the
                            // article with ActionValue.Mod.
                            TArtikel parent = null;
                            ExceptionUtils.DoCatched(
                                                     () =>
                                                     {
                                                         parent = wawi.Select<TArtikel>()
                                                                      .Where(TArtikel.Columns.ID, artikelshop.Artikel)
                                                                      .Where(
                                                                             TArtikel.Columns.VaterArtikel,
                                                                             ">",
                                                                             0)
                                                                      .ExecuteFirst();
                                                     }, useOwnTransaction: false);

                            if (parent != null)
                            {
                                ExceptionUtils.DoCatched(
                                                         () =>
                                                         {
                                                             var ar = new Artikel
                                                             {
                                                                 WawiId = artikelshop.Artikel,
                                                                 Parent = new Artikel { WawiId = parent.VaterArtikel }
                                                             };
                                                             result.Add(ar, ActionValue.Mod);
                                                         }, useOwnTransaction: false);
                            }
                            else
                            {
                                ExceptionUtils.DoCatched(
                                                         () =>
                                                         {
                                                             var a = new Artikel { WawiId = artikelshop.Artikel };
                                                             result.Add(a, ActionValue.Mod);
                                                         }, useOwnTransaction: false);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the Finish.
        /// </summary>
        /// <param name="wawi">The wawi.</param>
        /// <param name="idList">The artikel ids.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        public static void SetFinish(DatabaseConnector wawi, List<long> idList, WawiShop wawiShop)
        {
            // A null or empty list returns at once, without calling Wawi.FinishArtikel.
            if (idList?.Count == 0 || idList == null)
            {
                return;
            }

            var isFirst = true;
            // Each part from Split(Chunksize) is joined by Implode into one ", "-separated string
            // and sent in a single FinishArtikel call. The number of calls therefore grows with
            // the number of parts, not with the number of ids.
            foreach (var part in idList.Split(Chunksize))
            {
                try
                {
                    var commaSeparatedList = part.Implode(", ");

                    // Each part gets up to 10 attempts and stops at the first success. Of the
                    // failed attempts, only the one with index 4 is written to the log.
                    for (var i = 0; i < 10; i++)
                    {
                        try
                        {
                            // isFirst stays true until the first part is finished. Attempts for
                            // the first part therefore run without pausing, and every attempt for
                            // a later part waits one second first.
                            if (!isFirst)
                            {
                                Thread.Sleep(1000);
                            }

                            Wawi.FinishArtikel(wawi, commaSeparatedList, wawiShop.WawiId);
                            break;
                        }
                        catch (Exception e)
                        {
                            if (i == 4)
                            {
                                Log.Warning(e);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                // Clearing the flag after each part, including a part whose attempts all failed,
                // makes every later part pause before its attempts.
                isFirst = false;
            }
        }

        /// <summary>
        /// Deletes the Artikel.
        /// </summary>
        /// <param name="wawi">The Unicorn</param>
        /// <param name="tShop">The TShop.</param>
        public static void DeleteAllArtikel(DatabaseConnector wawi, TShop tShop)
        {
            // First the shop's link rows are deleted, then TQueue.DeleteAllArtikel runs, each in
            // its own DoCatched call. A failure in the first step does not stop the second.
            ExceptionUtils.DoCatched(
                                     () =>
                                     {
                                         wawi.Delete<TArtikelShop>()
                                             .Where(Columns.Shop, tShop.Id)
                                             .Execute();
                                     }, useOwnTransaction: false);

            ExceptionUtils.DoCatched(() => { TQueue.DeleteAllArtikel(wawi, tShop); }, useOwnTransaction: false);
        }

        /// <summary>
        /// Deletes the Artikel.
        /// </summary>
        /// <param name="wawi">The Unicorn</param>
        /// <param name="tShop">The TShop.</param>
        /// <param name="artikel">The Artikel.</param>
        public static void DeleteArtikel(DatabaseConnector wawi, TShop tShop, Artikel artikel)
        {
            // This deletes only the row matching both kShop and kArtikel, and then the matching
            // TQueue entries through TQueue.DeleteArtikel.
            ExceptionUtils.DoCatched(
                                     () =>
                                     {
                                         wawi.Delete<TArtikelShop>()
                                             .Where(Columns.Shop, tShop.Id)
                                             .Where(Columns.Artikel, artikel.WawiId)
                                             .Execute();
                                     }, useOwnTransaction: false);

            ExceptionUtils.DoCatched(() => { TQueue.DeleteArtikel(wawi, tShop, artikel); }, useOwnTransaction: false);
        }

        /// <summary>
        /// Adds the Artikel to shop.
        /// </summary>
        /// <param name="wawi">The Unicorn</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <param name="artikel">The Artikel.</param>
        public static void AddArtikelToShop(DatabaseConnector wawi, WawiShop wawiShop, Artikel artikel)
        {
            // Removing any existing link and queue entry first means the insert below leaves a
            // single row for this shop and article pair.
            ExceptionUtils.DoCatched(
                                     () => { DeleteArtikel(wawi, new TShop { Id = wawiShop.WawiId }, artikel); },
                                     useOwnTransaction: false);

            ExceptionUtils.DoCatched(
                                     () => { Table.TLog.ArticleChanged(wawi,
                                                                       artikel,
                                                                       string.Format("Artikel zum Webshop " +
                                                                                     $"kShop={wawiShop.WawiId} hinzugefügt")); },
                                     useOwnTransaction: false);

            // The new row has cInet 'Y' and nAktion 1, which is not in QuickActions, so GetFull
            // picks it up. This initializer is outside DoCatched, so an OverflowException from
            // Convert.ToInt32 reaches the caller.
            var tArtikelShop = new TArtikelShop
            {
                Shop = Convert.ToInt32(wawiShop.WawiId),
                Artikel = Convert.ToInt32(artikel.WawiId),
                Inet = "Y",
                DelInet = "N",
                Aktion = 1,
                InBearbeitung = false,
            };

            ExceptionUtils.DoCatched(() => { wawi.Insert(tArtikelShop); }, useOwnTransaction: false);
        }

        /// <summary>
        /// Adds the all Artikel to shop.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        public static void AddAllArtikelToShop(DatabaseConnector wawi, WawiShop wawiShop)
        {
            // This overload passes a callback that does nothing, so progress is not reported.
            AddAllArtikelToShop(wawi, wawiShop, trash => {});
        }

        /// <summary>
        /// Adds the all Artikel to shop.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <param name="log">The Logging tracer.</param>
        public static void AddAllArtikelToShop(DatabaseConnector wawi, WawiShop wawiShop, Action<ActionInterface> log)
        {
            ExceptionUtils.DoCatched(
                                     () =>
                                     {
                                         // The target shop is emptied before any article is added.
                                         // Each AddArtikelToShop call below also runs its own
                                         // DeleteArtikel.
                                         DeleteAllArtikel(
                                                          wawi,
                                                          new TShop
                                                          {
                                                              Id = wawiShop.WawiId
                                                          });
                                     }, useOwnTransaction: false);

            var artikels = wawi.Select<TArtikel>().Where(TArtikel.Columns.Aktiv, "Y").Execute();

            if (artikels != null)
            {
                // int1 holds the total number of active articles, and int2 counts how many are
                // done. With 3 articles the callback sees int2 as 1, 2 and then 3. When Execute
                // yields null, the callback is never called.
                var logInterface = new ActionInterface
                {
                    int1 = artikels.Count,
                    int2 = 0,
                };

                foreach (var tArtikel in artikels)
                {
                    AddArtikelToShop(wawi, wawiShop, new Artikel { WawiId = tArtikel.Id });

                    logInterface.int2++;
                    log(logInterface);
                }
            }
        }

        /// <summary>
        /// Adds the all Artikel from a shop to another.
        /// </summary>
        /// <param name="wawi">The Unicorn</param>
        /// <param name="wawiShopSource">The source WawiShop.</param>
        /// <param name="wawiShopTarget">The target WawiShop.</param>
        public static void AddAllShopArtikelToAnotherShop(DatabaseConnector wawi, WawiShop wawiShopSource, WawiShop wawiShopTarget)
        {
            // This overload passes a callback that does nothing, so progress is not reported.
            AddAllShopArtikelToAnotherShop(wawi, wawiShopSource, wawiShopTarget, trash => { });
        }

        /// <summary>
        /// Adds the all Artikel from a shop to another.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="wawiShopSource">The source WawiShop.</param>
        /// <param name="wawiShopTarget">The target WawiShop.</param>
        /// <param name="log">The tracer function.</param>
        public static void AddAllShopArtikelToAnotherShop(
            DatabaseConnector wawi,
            WawiShop wawiShopSource,
            WawiShop wawiShopTarget,
            Action<ActionInterface> log)
        {
            ExceptionUtils.DoCatched(
                                     () =>
                                     {
                                         // The target is cleared first. When the source and the
                                         // target are the same shop, its rows are already gone
                                         // once this delete has run, so GetShops below finds
                                         // nothing to copy.
                                         DeleteAllArtikel(
                                                          wawi,
                                                          new TShop { Id = wawiShopTarget.WawiId });
                                     }, useOwnTransaction: false);

            var artikels =
                    wawi.Select<TArtikel>().Where(TArtikel.Columns.Aktiv, "Y").Execute();

            if (artikels != null)
            {
                var logInterface = new ActionInterface
                {
                    int1 = artikels.Count,
                    int2 = 0,
                };

                foreach (var tArtikel in artikels)
                {
                    var artikel = new Artikel { WawiId = tArtikel.Id };

                    // GetShops runs one query per active article, plus a second query for negative
                    // ids. It counts only links whose cDelInet is 'N', a space or empty.
                    var shops = GetShops(wawi, artikel);

                    if (shops != null)
                    {
                        if (shops.Any(s => s.WawiId == wawiShopSource.WawiId))
                        {
                            AddArtikelToShop(wawi, wawiShopTarget, artikel);
                        }
                    }

                    // The counter advances for every active article, whether it was copied or not,
                    // so int2 reaches int1 at the end.
                    logInterface.int2++;
                    log(logInterface);
                }
            }
        }

        /// <summary>
        /// Re-Sheduls all Artikel of the Shop in the Queue.
        /// </summary>
        /// <param name="wawi">The Wawi.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        public static void RescheduleShopAllArtikel(DatabaseConnector wawi, WawiShop wawiShop)
        {
            try
            {
                var ta = new TArtikelShop();
                // The query sets cInet to 'Y' and nAktion to 1 for every row of the shop, which
                // places them all back in GetFull's selection. The interpolated character literals
                // become the text 'Y' and '1'.
                var query =
                        $"UPDATE {ta.TableName}" +
                        $" SET {ta.GetColumnName(Columns.Inet)} = '{'Y'}', {ta.GetColumnName(Columns.Aktion)} = '{'1'}'" +
                        $" WHERE {ta.GetColumnName(Columns.Shop)} = {wawiShop.WawiId}";
                wawi.Execute(query);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Re-Sheduls specific Artikel of the Shop in the Queue.
        /// </summary>
        /// <param name="wawi">The Wawi.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <param name="artikel">The Artikel.</param>
        public static void RescheduleShopSpecificArtikel(DatabaseConnector wawi, WawiShop wawiShop, Artikel artikel)
        {
            try
            {
                var ta = new TArtikelShop();
                // This is the same update as RescheduleShopAllArtikel, limited by an extra
                // condition to the one article.
                var query =
                        $"UPDATE { ta.TableName }" +
                        $" SET {ta.GetColumnName(Columns.Inet)} = '{'Y'}', {ta.GetColumnName(Columns.Aktion)} = '{'1'}'" +
                        $" WHERE {ta.GetColumnName(Columns.Shop)} = {wawiShop.WawiId}" +
                        $" AND {ta.GetColumnName(Columns.Artikel)} = {artikel.WawiId}";

                wawi.Execute(query);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// IsShopActive.
        /// </summary>
        /// <param name="wawi">The Wawi.</param>
        /// <param name="wawiShop">The WawiShop.</param>
        /// <param name="artikel">The Artikel.</param>
        /// <returns>The Boolean.</returns>
        public static bool? IsShopActive(DatabaseConnector wawi, WawiShop wawiShop, Artikel artikel)
        {
            try
            {
                // The result is true when any row exists for the shop and article, whatever its
                // cInet, cDelInet or nAktion values, and false when none exists.
                return wawi.Select<TArtikelShop>()
                           .Where(Columns.Shop, wawiShop.WawiId)
                           .Where(Columns.Artikel, artikel.WawiId)
                           .ExecuteFirst() != null;
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            // null is returned only when the query threw; it means the state is unknown, not that
            // the article is absent.
            return null;
        }

        /// <summary>
        /// FindAllJTLShopsForArticle.
        /// </summary>
        /// <param name="wawi">The Wawi.</param>
        /// <param name="artikel">The Artikel.</param>
        public static void FindAllJTLShopsForArticle(DatabaseConnector wawi, Artikel artikel)
        {
            try
            {
                // A null article or an id of 0 or below returns without a query, so ArtikelUrls is
                // left unchanged.
                if (null == artikel || artikel.WawiId <= 0)
                {
                    return;
                }

                // Only shops with Gesperrt 0 and Typ 0 are checked. If Execute yields null, the
                // foreach throws, and the outer catch logs it.
                var shops = wawi.Select<TShop>()
                                .Where(TShop.Columns.Gesperrt, 0)
                                .Where(TShop.Columns.Typ, 0)
                                .Execute();

                foreach (var shop in shops)
                {
                    // The inner try lets one failing shop be logged while the loop goes on to the
                    // next shop.
                    try
                    {
                        var artikelInShop = wawi.Select<TArtikelShop>()
                                                .Where(Columns.Shop, shop.Id)
                                                .Where(Columns.Artikel, artikel.WawiId)
                                                .Where(Columns.Aktion, 0)
                                                .ExecuteFirst();

                        if (null != artikelInShop)
                        {
                            var webUrl = shop.ServerWeb;
                            if (webUrl.HasContent())
                            {
                                // A single trailing slash or backslash is cut off before
                                // "/index.php?a=" and the article id are appended. For id 15, a
                                // ServerWeb ending in "/" yields one address ending in
                                // "/index.php?a=15" rather than a doubled slash.
                                if (webUrl[webUrl.Length - 1] == '/' ||
                                    webUrl[webUrl.Length - 1] == '\\')
                                {
                                    webUrl = webUrl.Substring(0, webUrl.Length - 1);
                                }

                                var url = $"{webUrl}/index.php?a={artikel.WawiId}";

                                // The address is added to ArtikelUrls only when
                                // HtmlUtils.isJtlProductPage accepts it. Articles that are linked
                                // but not confirmed get no entry.
                                if (HtmlUtils.isJtlProductPage(url))
                                {
                                    artikel.ArtikelUrls.Add(url);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }
    }
}
