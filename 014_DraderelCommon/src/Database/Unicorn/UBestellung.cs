/*
 * Tracks the processing state of marketplace orders in tBestellung: sent, paid, cancelled,
 * finished, statistic, feedback, confirmation, tracking, logistics and lock flags. Rows are found
 * through GetOrCreate, which tries the Wawi order ID, then the marketplace order ID, and otherwise
 * builds a new unsaved row. Save and the Set* methods go through GetOrCreate and then persist with
 * unicorn.Save. Setting the send, paid, cancelled or statistic flag can also mark the order
 * finished. Per-shop queries filter on the UsePlayground setting loaded per call, while the two
 * maintenance routines at the end scan the whole table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Enums;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public sealed class UBestellung : UnicornTable
    {
        #region Enums

        public enum Columns
        {
            ID,

            Playground,
            Marketplace,
            ShopId,
            WawiOrderId,
            MarketplaceOrderId,
            OrderDate,
            Value,
            Send,
            Paid,
            Canceled,
            Finished,
            Statistic,
            Feedback,
            OrderConfirmation,
            KdNrMarketplace,
            ShopArtIds,
            Tracking,
            InLogistics,
            Locked,
            /// <summary>
            /// Aliases reuse the index of the member they name. A new member added after
            /// BestellDatum would be numbered OrderDate + 1 = 7 and collide with Value, so new
            /// columns must go before the aliases.
            /// </summary>
            Shop = ShopId,
            kBestellung = ID,
            kBestellung_Wawi = WawiOrderId,
            BestellDatum = OrderDate,
        }

        #endregion

        public UBestellung() : base(typeof(UBestellung.Columns)) { }

        public override string TableName => "tBestellung";

        #region Columns

        /// <summary>
        /// A null column value reads as false through the bool? cast and the ?? fallback.
        /// </summary>
        public bool Playground                  { get { return (bool?)this[(int)Columns.Playground] ?? false; } private set { this[(int)Columns.Playground] = value; } }
        public string Marketplace               { get { return (string)this[(int)Columns.Marketplace]; } private set { this[(int)Columns.Marketplace] = value; } }
        public int ShopId                       { get { return GetInt32((int)Columns.ShopId); } private set { this[(int)Columns.ShopId] = value; } }
        public long WawiOrderId                 { get { return GetInt64((int)Columns.WawiOrderId); } set { this[(int)Columns.WawiOrderId] = value; } }
        public string MarketplaceOrderId        { get { return (string)this[(int)Columns.MarketplaceOrderId]; } private set { this[(int)Columns.MarketplaceOrderId] = value; } }
        public DateTime? OrderDate              { get { return (DateTime?)this[(int)Columns.OrderDate]; } private set { this[(int)Columns.OrderDate] = value; } }
        public decimal Value                    { get { return GetDecimal((int)Columns.Value); } private set { this[(int)Columns.Value] = value; } }
        public bool Send                        { get { return (bool?)this[(int)Columns.Send] ?? false; } private set { this[(int)Columns.Send] = value; } }
        public bool Paid                        { get { return (bool?)this[(int)Columns.Paid] ?? false; } private set { this[(int)Columns.Paid] = value; } }
        public bool Canceled                    { get { return (bool?)this[(int)Columns.Canceled] ?? false; } private set { this[(int)Columns.Canceled] = value; } }
        public bool Finished                    { get { return (bool?)this[(int)Columns.Finished] ?? false; } private set { this[(int)Columns.Finished] = value; } }
        public bool Statistic                   { get { return (bool?)this[(int)Columns.Statistic] ?? false; } private set { this[(int)Columns.Statistic] = value; } }
        public bool Feedback                    { get { return (bool?)this[(int)Columns.Feedback] ?? false; } private set { this[(int)Columns.Feedback] = value; } }
        public bool OrderConfirmation           { get { return (bool?)this[(int)Columns.OrderConfirmation] ?? false; } private set { this[(int)Columns.OrderConfirmation] = value; } }
        public string KdNrMarketplace           { get { return (string)this[(int)Columns.KdNrMarketplace]; } private set { this[(int)Columns.KdNrMarketplace] = value; } }
        /// <summary>
        /// The article IDs are stored as a JSON array string. The getter returns a new list on each
        /// call, so changing that list does not change the row; assign a list back to persist it. A
        /// null column, or JSON that fails to parse, yields an empty list, with the parse failure
        /// logged. A stored JSON null deserializes to null.
        /// </summary>
        public List<string> ShopArtIds
        {
            get
            {
                List<string> shopArtIds = new List<string>();

                try
                {
                    string idsJson = (string)this[(int)Columns.ShopArtIds];

                    if (idsJson != null)
                        shopArtIds = JsonConvert.DeserializeObject<List<string>>(idsJson);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }

                return shopArtIds;
            }

            set { this[(int)Columns.ShopArtIds] = JsonConvert.SerializeObject(value); }
        }
        public bool Tracking                    { get { return (bool?)this[(int)Columns.Tracking] ?? false; } private set { this[(int)Columns.Tracking] = value; } }
        public bool InLogistics                 { get { return (bool?)this[(int)Columns.InLogistics] ?? false; } private set { this[(int)Columns.InLogistics] = value; } }
        public bool Locked                      { get { return (bool?)this[(int)Columns.Locked] ?? false; } private set { this[(int)Columns.Locked] = value; } }

        #endregion

        /// <summary>
        /// Indexes 0 to 19 follow the Columns enum order up to Locked; the aliases add no columns.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kId");
            RegisterColumn(1, "bPlayground");
            RegisterColumn(2, "cMarketplace");
            RegisterColumn(3, "kShopId");
            RegisterColumn(4, "cWawiOrderId");
            RegisterColumn(5, "cMarketplaceOrderId");
            RegisterColumn(6, "dOrderDate");
            RegisterColumn(7, "fValue");
            RegisterColumn(8, "bSend");
            RegisterColumn(9, "bPaid");
            RegisterColumn(10, "bCanceled");
            RegisterColumn(11, "bFinished");
            RegisterColumn(12, "bStatistic");
            RegisterColumn(13, "bFeedback");
            RegisterColumn(14, "bOrderConfirmation");
            RegisterColumn(15, "cKdNrMarketplace");
            RegisterColumn(16, "cShopArtIds");
            RegisterColumn(17, "bTracking");
            RegisterColumn(18, "bInLogistics");
            RegisterColumn(19, "bLocked");
        }

        /// <summary>
        /// Maps the row back to a Bestellung: MarketplaceOrderId becomes ShopId, and a missing
        /// OrderDate becomes the current time. Paid fills both Paid and Bezahlt. With withArticles,
        /// each stored article ID becomes an Artikel that has only its ShopId set.
        /// </summary>
        public Bestellung ToBestellung(DatabaseConnector unicorn, bool withArticles = false)
        {
            var bestellung = new Bestellung()
            {
                WawiId = WawiOrderId,
                ShopId = MarketplaceOrderId,
                Bestelldatum = OrderDate ?? DateTime.Now,
                Gesamtkosten = Value,
                Paid = Paid,
                Bezahlt = Paid,
                Send = Send
            };

            var shop = UShop.GetShop(unicorn, ShopId);

            if (withArticles)
            {
                bestellung.Artikel = new List<Artikel>();

                foreach (var shopId in ShopArtIds)
                {
                    try
                    {
                        var artikel = new Artikel()
                        {
                            ShopId = shopId
                        };

                        bestellung.Artikel.Add(artikel);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }
            }

            bestellung.Shop = shop.Convert();

            return bestellung;
        }

        #region Management

        /// <summary>
        /// Each Set call below runs its own GetOrCreate and Save. The finished check reads the
        /// passed Bestellung, not the stored row, and does not look at value. For example, a paid
        /// order gets Finished = true whichever send value is passed.
        /// </summary>
        public static void SetSend(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value, bool withTrackingId)
        {
            Set(unicorn, shop, bestellung, Columns.Send, value);

            if (withTrackingId)
                Set(unicorn, shop, bestellung, Columns.Tracking, value);

            if (bestellung.Paid || bestellung.Bezahlt)
                SetFinished(unicorn, shop, bestellung, true);
        }

        /// <summary>
        /// Marks the order finished when the passed Bestellung is already sent, whatever paid value
        /// is passed.
        /// </summary>
        public static void SetPaid(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.Paid, value);

            if (bestellung.Send)
                SetFinished(unicorn, shop, bestellung, true);
        }

        /// <summary>
        /// Statistic is cleared before Canceled is written when value is true. Finished is set to
        /// true for either value.
        /// </summary>
        public static void SetCanceled(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            //canceled can not be in statistin
            if (value)
                Set(unicorn, shop, bestellung, Columns.Statistic, false);

            Set(unicorn, shop, bestellung, Columns.Canceled, value);
            SetFinished(unicorn, shop, bestellung, true);
        }

        public static void SetFinished(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.Finished, value);
        }

        /// <summary>
        /// Example: Paid or Bezahlt true with Send true gives finished, and so does Canceled true;
        /// an order that is paid but not sent stays unfinished.
        /// </summary>
        public static void SetStatistic(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.Statistic, value);

            if (((bestellung.Paid || bestellung.Bezahlt) && bestellung.Send) || bestellung.Canceled)
                SetFinished(unicorn, shop, bestellung, true);
        }

        public static void SetFeedback(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.Feedback, value);
        }

        public static void SetOrderConfirmation(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.OrderConfirmation, value);
        }

        public static void SetInLogistics(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.InLogistics, value);
        }

        public static void SetLocked(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, bool value)
        {
            Set(unicorn, shop, bestellung, Columns.Locked, value);
        }

        /// <summary>
        /// Loads or creates the row, writes one flag and saves it at once. For an order with no row
        /// yet, this saves a new row that holds the Create defaults plus this flag.
        /// </summary>
        private static void Set(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, Columns column, bool value)
        {
            var uBestellung = GetOrCreate(unicorn, shop, bestellung);
            uBestellung[(int)column] = value;

            unicorn.Save(uBestellung);
        }

        /// <summary>
        /// Returns this shop's orders that are not finished, not sent and not cancelled, with
        /// OrderDate in the last days days. days is put into the SQL text; for example, 7 gives
        /// OrderDate &gt;= DATEADD(day, -7, GETDATE()), measured from the database server's clock.
        /// </summary>
        public static List<UBestellung> GetUnfinished(DatabaseConnector unicorn, UShop shop, int days)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellungen = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Finished, false)
                .Where(Columns.Send, false)
                .Where(Columns.Canceled, false)
                .WhereRaw("AND", Columns.OrderDate, $">= DATEADD(day, -{days}, GETDATE())")
                .Execute();

            return uBestellungen;
        }

        /// <summary>
        /// True only when a row for this Wawi order ID in this shop and playground mode has
        /// InLogistics set.
        /// </summary>
        public static bool GetInLogistics(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellung = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiOrderId, bestellung.WawiId)
                .Where(Columns.InLogistics, true)
                .ExecuteFirst();

            return uBestellung != null;
        }

        /// <summary>
        /// Returns the orders still waiting for payment: Paid is false and the order is not
        /// cancelled.
        /// </summary>
        public static List<UBestellung> GetBezahlt(DatabaseConnector unicorn, UShop shop)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellungen = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Paid, false)
                .Where(Columns.Canceled, false)
                .Execute();

            return uBestellungen;
        }

        /// <summary>
        /// Returns the orders not yet sent and not cancelled, whatever their paid state.
        /// </summary>
        public static List<UBestellung> GetVersand(DatabaseConnector unicorn, UShop shop)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellungen = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Send, false)
                .Where(Columns.Canceled, false)
                .Execute();

            return uBestellungen;
        }

        /// <summary>
        /// Returns the orders that are sent but have no tracking flag, excluding cancelled ones.
        /// </summary>
        public static List<UBestellung> GetWithoutTracking(DatabaseConnector unicorn, UShop shop)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellungen = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Send, true)
                .Where(Columns.Tracking, false)
                .Where(Columns.Canceled, false)
                .Execute();

            return uBestellungen;
        }

        /// <summary>
        /// Returns the orders that are sent, paid, not cancelled and have no feedback yet.
        /// </summary>
        public static List<UBestellung> GetFeedback(DatabaseConnector unicorn, UShop shop)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellungen = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Send, true)
                .Where(Columns.Paid, true)
                .Where(Columns.Canceled, false)
                .Where(Columns.Feedback, false)
                .Execute();

            return uBestellungen;
        }

        /// <summary>
        /// Overwrites the identity and value fields of an existing or new row. The customer number
        /// is written only when it has content, so a blank one keeps the stored value. ShopArtIds
        /// is replaced only when at least one article has a non-empty ShopId. The stored ShopId
        /// comes from bestellung.Shop.Id, while the lookup uses shop.Id.
        /// </summary>
        public static void Save(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            var uBestellung = GetOrCreate(unicorn, shop, bestellung);

            uBestellung.ShopId = (int)bestellung.Shop.Id;
            uBestellung.Marketplace = bestellung.Shop.Marketplace.ToString();
            uBestellung.WawiOrderId = bestellung.WawiId;
            uBestellung.MarketplaceOrderId = bestellung.ShopId;
            uBestellung.OrderDate = bestellung.Bestelldatum;
            uBestellung.Value = bestellung.Gesamtkosten;

            if (bestellung.Kunde != null && TextUtils.HasContent(bestellung.Kunde.Kundennummer))
                uBestellung.KdNrMarketplace = bestellung.Kunde.Kundennummer;

            if (bestellung.Artikel != null)
            {
                var ids = new List<string>();

                foreach (var artikel in bestellung.Artikel)
                {
                    if (TextUtils.HasContent(artikel.ShopId))
                        ids.Add(artikel.ShopId);
                }

                if (ids.Count > 0)
                    uBestellung.ShopArtIds = ids;
            }

            unicorn.Save(uBestellung);
        }

        /// <summary>
        /// Lookup order: Wawi ID first, then marketplace order ID, then a new unsaved row. For
        /// example, an order with WawiId 0 and marketplace ID "A1" is matched only by "A1". The
        /// created row is persisted only by the caller's Save.
        /// </summary>
        public static UBestellung GetOrCreate(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            return GetByWawiId(unicorn, shop, bestellung) ?? GetByShopId(unicorn, shop, bestellung) ?? Create(unicorn, shop, bestellung);
        }

        public static UBestellung GetByWawiId(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            // A WawiId of zero or less counts as not yet assigned, so no query is run.
            if (bestellung.WawiId <= 0)
                return null;

            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellung = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiOrderId, bestellung.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .ExecuteFirst();

            return uBestellung;
        }

        public static UBestellung GetByShopId(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            // Without a marketplace order ID there is nothing to match on, so no query is run.
            if (!TextUtils.HasContent(bestellung.ShopId))
                return null;

            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellung = unicorn.Select<UBestellung>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.MarketplaceOrderId, bestellung.ShopId)
                .Where(Columns.ShopId, shop.Id)
                .ExecuteFirst();

            return uBestellung;
        }

        /// <summary>
        /// Builds the row in memory only. Playground is copied from the settings so the per-shop
        /// queries find the row again under the same mode. Paid starts true only when BestellStatus
        /// is InBearbeitung. Locked is not set and reads as false.
        /// </summary>
        public static UBestellung Create(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uBestellung = new UBestellung
            {
                Playground = settings.UsePlayground,
                ShopId = (int)bestellung.Shop.Id,
                Marketplace = bestellung.Shop.Marketplace.ToString(),
                WawiOrderId = bestellung.WawiId,
                MarketplaceOrderId = bestellung.ShopId,
                OrderDate = bestellung.Bestelldatum,
                Value = bestellung.Gesamtkosten,
                Send = false,
                Paid = bestellung.BestellStatus == Status.InBearbeitung,
                Canceled = false,
                Finished = false,
                Statistic = false,
                Feedback = false,
                OrderConfirmation = false,
                Tracking = false,
                InLogistics = false
            };

            return uBestellung;
        }

        /// <summary>
        /// Selects every row whose cWawiOrderId occurs more than once in the whole table, across
        /// shops and playground modes. For each such row, it ORs the five flags over all rows with
        /// that Wawi ID and writes the result to each of them. Example: twin A is sent and twin B
        /// is paid, so both end up sent and paid. A group of n rows is reprocessed n times, with
        /// the same result. Rows with WawiOrderId of zero or less are skipped.
        /// </summary>
        public static void EqualOldDuplicates(DatabaseConnector unicorn)
        {
            try
            {
                var same = unicorn.Select<UBestellung>().WhereRaw(Columns.WawiOrderId, "in (select cWawiOrderId from tBestellung group by cWawiOrderId having count(cWawiOrderId) > 1)").Execute();

                if (same != null && same.Count > 0)
                {
                    foreach (var uBestellung in same)
                    {
                        if (uBestellung.WawiOrderId <= 0)
                            continue;

                        bool send = false;
                        bool paid = false;
                        bool canceled = false;
                        bool finished = false;
                        bool statistic = false;

                        var newer = unicorn.Select<UBestellung>().Where(Columns.WawiOrderId, uBestellung.WawiOrderId).Execute();

                        if (newer != null && newer.Count > 0)
                        {
                            try
                            {
                                foreach (var newerTwin in newer)
                                {
                                    if (newerTwin.Send)
                                        send = true;

                                    if (newerTwin.Paid)
                                        paid = true;

                                    if (newerTwin.Canceled)
                                        canceled = true;

                                    if (newerTwin.Finished)
                                        finished = true;

                                    if (newerTwin.Statistic)
                                        statistic = true;
                                }

                                foreach (var newerTwin in newer)
                                {
                                    newerTwin.Send = send;
                                    newerTwin.Paid = paid;
                                    newerTwin.Canceled = canceled;
                                    newerTwin.Finished = finished;
                                    newerTwin.Statistic = statistic;

                                    unicorn.Save(newerTwin);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Log.Warning(ex);
                            }
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Runs two passes over all shops and modes. Unfinished rows that are both paid and sent
        /// get Finished, and then unfinished cancelled rows get Finished. A row that fails to save
        /// is logged and skipped, so the remaining rows are still processed.
        /// </summary>
        public static void SetAllOldFinished(DatabaseConnector unicorn)
        {
            try
            {
                var toSet = unicorn.Select<UBestellung>().Where(Columns.Finished, false).Where(Columns.Paid, true).Where(Columns.Send, true).Execute();

                if (toSet != null)
                {
                    foreach (var uBestellung in toSet)
                    {
                        try
                        {
                            uBestellung.Finished = true;

                            unicorn.Save(uBestellung);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warning(ex);
                        }
                    }
                }

                var toSetCanceled = unicorn.Select<UBestellung>().Where(Columns.Finished, false).Where(Columns.Canceled, true).Execute();

                if (toSetCanceled != null)
                {
                    foreach (var uBestellung in toSetCanceled)
                    {
                        try
                        {
                            uBestellung.Finished = true;

                            unicorn.Save(uBestellung);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warning(ex);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log.Warning(ex);
            }
        }
        #endregion
    }
}
