/*
 * Maps tBestellungAlt, whose rows pair an old Wawi order key with the key of the order it was
 * merged into, and uses it to repair order references. Both GetNewWawiOrderId overloads look up
 * the replacement key, one by old key and one by the shop order number string.
 * UpdateWawiIdOfMergedOrders walks recent unfinished orders in the unicorn database and opens each
 * shop's Wawi connection from its settings. Where the stored Wawi order no longer exists in
 * tBestellung, it swaps in the key found by the old-key overload and saves the order.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TBestellungAlt : WawiTable
	{
		public override bool AutoIncrement
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// HasId is false and Columns starts with BestellungAlt, so the data columns begin at index
		/// 0 with no id slot before them.
		/// </summary>
		public override bool HasId
		{
			get
			{
				return false;
			}
		}

		public override string TableName
		{
			get
			{
				return "tBestellungAlt";
			}
		}

		public int BestellungAlt
		{
			get
			{
				return this.GetInt32(0);
			}
			set
			{
				this[0] = value;
			}
		}

		public int BestellungNeu
		{
			get
			{
				return this.GetInt32(1);
			}
			set
			{
				this[1] = value;
			}
		}

		public string BestellNr
		{
			get
			{
				return (string) this[2];
			}
			set
			{
				this[2] = value;
			}
		}

		/// <summary>
		/// The value is cast straight from the indexer, so a null stored value reads as null
		/// instead of a default date.
		/// </summary>
		public DateTime? Erstellt
		{
			get
			{
				return (DateTime?) this[3];
			}
			set
			{
				this[3] = value;
			}
		}

		public int InetBestellung
		{
			get
			{
				return this.GetInt32(4);
			}
			set
			{
				this[4] = value;
			}
		}

		public string VersandInfo
		{
			get
			{
				return (string) this[5];
			}
			set {
				this [5] = value;
			}
		}

		public DateTime? Versandt {
			get {
				return (DateTime?)this [6];
			}
			set {
				this [6] = value;
			}
		}

		public string IdentCode {
			get {
				return (string)this [7];
			}
			set {
				this [7] = value;
			}
		}

		public DateTime? LieferDatum {
			get {
				return (DateTime?)this [8];
			}
			set {
				this [8] = value;
			}
		}

		public int BestellHinweis {
			get {
				return GetInt32 (9);
			}
			set {
				this [9] = value;
			}
		}

		public int Shop {
			get {
				return GetInt32 (10);
			}
			set {
				this [10] = value;
			}
		}

		public int Logistik {
			get {
				return GetInt32 (11);
			}
			set {
				this [11] = value;
			}
		}

		public int Platform {
			get {
				return GetInt32 (12);
			}
			set {
				this [12] = value;
			}
		}

		public decimal Gutschein {
			get {
				return GetDecimal (13);
			}
			set {
				this [13] = value;
			}
		}

		public string InetBestellungString {
			get {
				return (string)this [14];
			}
			set {
				this [14] = value;
			}
		}

		public string Status {
			get {
				return (string)this [15];
			}
			set {
				this [15] = value;
			}
		}

		public enum Columns
		{
			BestellungAlt,
			BestellungNeu,
			BestellNr,
			Erstellt,
			InetBestellung,
			VersandInfo,
			Versandt,
			IdentCode,
			LieferDatum,
			BestellHinweis,
			Shop,
			Logistik,
			Platform,
			Gutschein,
			InetBestellungString,
			Status
		}

		public TBestellungAlt () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.BestellungAlt, "kBestellungAlt");
			RegisterColumn ((int)Columns.BestellungNeu, "kBestellungNeu");
			RegisterColumn ((int)Columns.BestellNr, "cBestellNr");
			RegisterColumn ((int)Columns.Erstellt, "dErstellt");
			RegisterColumn ((int)Columns.InetBestellung, "kInetBestellung");
			RegisterColumn ((int)Columns.VersandInfo, "cVersandInfo");
			RegisterColumn ((int)Columns.Versandt, "dVersandt");
			RegisterColumn ((int)Columns.IdentCode, "cIdentCode");
			RegisterColumn ((int)Columns.LieferDatum, "dLieferDatum");
			RegisterColumn ((int)Columns.BestellHinweis, "kBestellHinweis");
			RegisterColumn ((int)Columns.Shop, "kShop");
			RegisterColumn ((int)Columns.Logistik, "kLogistik");
			RegisterColumn ((int)Columns.Platform, "nPlatform");
			RegisterColumn ((int)Columns.Gutschein, "fGutschein");
			RegisterColumn ((int)Columns.InetBestellungString, "cInetBestellung");
			RegisterColumn ((int)Columns.Status, "cStatus");
		}

		/// <summary>
		/// Erhalte neue Wawi-Id für bestellung, die zusammengefasst wurden.
		/// </summary>
		public static int GetNewWawiOrderId (DatabaseConnector wawi, long oldWawiOrderId)
		{
			// Returns -1 when no row matches, when the new key is not positive, when it equals the
			// old key, or when the query throws, so callers only test for a value above zero.
			// Example: a row with kBestellungAlt 100 and kBestellungNeu 250 gives 250; with
			// kBestellungNeu 100 it gives -1.
			int re = -1;
			try {
				var new_order = wawi.Select<TBestellungAlt> ()
				                         .Where (Columns.BestellungAlt, oldWawiOrderId)
				                         .ExecuteFirst ();

				if (new_order != null) {
					if (new_order.BestellungNeu > 0) {
						// Returning the old key would make the caller overwrite an id with the
						// same id.
						if (new_order.BestellungNeu != oldWawiOrderId) {
							re = new_order.BestellungNeu;
						}
					}
				}
			} catch {
			}
			return re;
		}

		/// <summary>
		/// Erhalte neue Wawi-Id für bestellung, die zusammengefasst wurden.
		/// </summary>
		public static int GetNewWawiOrderId (DatabaseConnector wawi, string inetBestellNr)
		{
			// Same lookup, but by the cInetBestellung string, with no comparison against an old
			// key; a missing row or any exception yields -1.
			int re = -1;
			try {
				var new_order = wawi.Select<TBestellungAlt> ()
				                         .Where (Columns.InetBestellungString, inetBestellNr)
				                         .ExecuteFirst ();

				if (new_order != null) {
					if (new_order.BestellungNeu > 0) {
						re = new_order.BestellungNeu;
					}
				}
			} catch {
			}
			return re;
		}

		/// <summary>
		/// Aktualisiert die WawiId der Orders, die vom Marktplatz kommen, aber von der Wawi zusammengefasst wurden.
		/// </summary>
		public static void UpdateWawiIdOfMergedOrders (DatabaseConnector unicorn)
		{
			try {
				// Only unfinished orders with an order date within the last three months are
				// considered. For example, run on 15 June, this covers orders dated from 15 March
				// on.
				var oldOrders = unicorn.Select<UBestellung> ()
				                            .Where (UBestellung.Columns.Finished, false)
				                            .Where (UBestellung.Columns.BestellDatum, ">=", DateTime.Now.AddMonths (-3))
				                            .Execute ();
				// Each order has its own try block, so a missing shop, a failed settings load or a
				// database error is logged and the loop goes on with the next order.
				if (oldOrders != null) {
					foreach (var order in oldOrders) {
						try {
							var shop = UShop.GetShop (unicorn, order.ShopId);
							if (shop != null) {
								// Settings are loaded per order, so each order is checked against
								// the Wawi database of its own shop through settings.JtlAccess.
								var settings = SettingsConnector.LoadSettings (unicorn, shop, false);
								if (settings != null) {
									DatabaseConnector.DoWith (delegate (DatabaseConnector wawi) {
										var realOrder = wawi.Select<TBestellung> ()
										                     .Where (TBestellung.Columns.ID, order.WawiOrderId)
										                     .ExecuteFirst ();
										// Only a reference that no longer resolves in tBestellung
										// is replaced. Example: WawiOrderId 100 is missing and
										// tBestellungAlt maps 100 to 250, so the order is saved
										// with 250.
										if (realOrder == null) {
											int newWawiId = GetNewWawiOrderId (wawi, order.WawiOrderId);
											if (newWawiId > 0) {
												order.WawiOrderId = newWawiId;
												// The save goes through the unicorn connector
												// captured from the outer method, while the lookups
												// above use the Wawi connection opened by DoWith.
												unicorn.Save (order);
											}
										}
									}, settings.JtlAccess);
								}
							}
						} catch (Exception ex) {
							Log.Warning (ex);
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex);
			}
		}
	}
}
