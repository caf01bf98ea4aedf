/*
 * Finds the net price of an article for the customer group of a shop and turns it into gross
 * prices. Get and GetStaffel share one lookup of the price header: first for the group and shopId,
 * then for shopId above 0 group 1 in shop 0, then the group in shop 0. Get reads only the detail
 * that starts at quantity 0 and, if none has a price, falls back to the larger of the group or
 * category discount applied to the article's own price. GetStaffel returns every priced detail as
 * a tier. SetPreis and GetStaffelpreise convert those net prices to gross with the article's VAT.
 */
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TPreise : WawiTable
	{
		#region Constructor/Destructor

		public enum Columns
		{
			ID,
			Artikel,
			KundenGruppe,
			Shop,
			Kunde,
		}

		public TPreise() : base(typeof(Columns)) { }

		#endregion Constructor/Destructor

		#region Properties

		public override string TableName => "tPreis";

		public int Artikel
		{
			get { return GetInt32((int)Columns.Artikel); }
			set { this[(int)Columns.Artikel] = value; }
		}

		public int KundenGruppe
		{
			get { return GetInt32((int)Columns.KundenGruppe); }
			set { this[(int)Columns.KundenGruppe] = value; }
		}

		public int Shop
		{
			get { return GetInt32((int)Columns.Shop); }
			set { this[(int)Columns.Shop] = value; }
		}

		public int Kunde
		{
			get { return GetInt32((int)Columns.Kunde); }
			set { this[(int)Columns.Kunde] = value; }
		}

		#endregion Properties

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.ID,           "kPreis");
			RegisterColumn((int)Columns.Artikel,      "kArtikel");
			RegisterColumn((int)Columns.KundenGruppe, "kKundenGruppe");
			RegisterColumn((int)Columns.Shop,         "kShop");
			RegisterColumn((int)Columns.Kunde,        "kKunde");
		}

		#region Methods

		/// <summary>
		/// Leaves artikel.Preis unchanged when Get finds neither a price nor a discount.
		/// </summary>
		public static void SetPreis(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, int shopId)
		{
			var preis = Get(wawi, unicorn, shop, artikel, shopId);
			if (preis != null)
			{
				artikel.Preis = JtlConnector.CalcBrutto(preis.NettoPreis, artikel.MwSt);
			}
		}

		/// <summary>
		/// Keys are the starting quantities; two tiers with the same AnzahlAb leave the later one
		/// in the dictionary.
		/// </summary>
		public static Dictionary<int, decimal> GetStaffelpreise(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, int shopId)
		{
			var result = new Dictionary<int, decimal>();
			foreach (var preis in GetStaffel(wawi, unicorn, shop, artikel, shopId))
			{
				result[preis.Anzahl] = JtlConnector.CalcBrutto(preis.NettoPreis, artikel.MwSt);
			}
			return result;
		}

		public static PreisKombi Get(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, int shopId)
		{
			// No customer group means no price at all, so the method ends with null.
			var kundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
			if (kundenGruppe != null)
			{
				var preis =
					wawi.Select<TPreise>()
					    .Where(Columns.Artikel, artikel.WawiId)
					    .Where(Columns.KundenGruppe, kundenGruppe.Id)
					    .Where(Columns.Shop, shopId)
					    .Where(Columns.Kunde, 0)
					    .ExecuteFirst();
				// With shopId 0 the first query already looked in shop 0, so the fallbacks run
				// only for a positive shopId.
				if ((preis == null) && (shopId > 0))
				{
					// Group 1 in shop 0 is tried before the article's own group in shop 0.
					preis =
						wawi.Select<TPreise>()
						    .Where(Columns.Artikel, artikel.WawiId)
						    .Where(Columns.KundenGruppe, 1)
						    .Where(Columns.Shop, 0)
						    .Where(Columns.Kunde, 0)
						    .ExecuteFirst();
					if (preis == null)
					{
						preis =
							wawi.Select<TPreise>()
							    .Where(Columns.Artikel, artikel.WawiId)
							    .Where(Columns.KundenGruppe, kundenGruppe.Id)
							    .Where(Columns.Shop, 0)
							    .Where(Columns.Kunde, 0)
							    .ExecuteFirst();
					}
				}

				if (preis != null)
				{
					var detail =
						wawi.Select<TPreisDetail>()
						    .Where(TPreisDetail.Columns.Preis, preis.Id)
						    .Where(TPreisDetail.Columns.AnzahlAb, 0)
						    .ExecuteFirst();
					// A detail with a net price of zero counts as no price and leads to the
					// discount path.
					if ((detail != null) && (detail.NettoPreis != decimal.Zero))
					{
						// Shop is 0 here even if the price came from the shop-specific row.
						return new PreisKombi
						{
							KundenGruppe = System.Convert.ToInt32(kundenGruppe.Id),
							Artikel      = System.Convert.ToInt32(artikel.WawiId),
							Shop         = 0,
							NettoPreis   = detail.NettoPreis,
							Anzahl       = detail.AnzahlAb,
						};
					}
				}

				// The discount is the larger of the group discount and the category discount for
				// the article's categories.
				float rabatt = (float)kundenGruppe.Rabatt;
				float katRabatt = (float)TKategorieRabatt.GetRabatt(wawi, artikel.Kategorien, kundenGruppe);
				if (katRabatt > rabatt)
				{
					rabatt = katRabatt;
				}

				// A discount within 0.0001 of zero gives null, so the plain article price stays in
				// use.
				if (MathUtils.IsApproximatelyEqual(rabatt, 0, 0.0001))
				{
					return null;
				}

				// E.g. a 10 percent discount gives (100 - 10) / 100 = 0.9, so a net price of 50
				// becomes 45.
				var netto = JtlConnector.CalcNetto(artikel.Preis, artikel.MwSt) * System.Convert.ToDecimal((100.0f - rabatt) / 100.0f);
				// Unlike the detail path, this result carries the passed shopId.
				return new PreisKombi
				{
					KundenGruppe = System.Convert.ToInt32(kundenGruppe.Id),
					Artikel      = System.Convert.ToInt32(artikel.WawiId),
					Shop         = shopId,
					NettoPreis   = netto,
					Anzahl       = 0,
				};
			}

			return null;
		}

		/// <summary>
		/// Uses the same three-step header lookup as Get but has no discount fallback; it returns
		/// an empty list when no group, header or priced detail is found.
		/// </summary>
		public static List<PreisKombi> GetStaffel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, int shopId)
		{
			var kundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
			var result = new List<PreisKombi>();
			if (kundenGruppe != null)
			{
				var preis =
					wawi.Select<TPreise>()
					    .Where(Columns.Artikel, artikel.WawiId)
					    .Where(Columns.KundenGruppe, kundenGruppe.Id)
					    .Where(Columns.Shop, shopId)
					    .Where(Columns.Kunde, 0)
					    .ExecuteFirst();
				if ((preis == null) && (shopId > 0))
				{
					preis =
						wawi.Select<TPreise>()
						    .Where(Columns.Artikel, artikel.WawiId)
						    .Where(Columns.KundenGruppe, 1)
						    .Where(Columns.Shop, 0)
						    .Where(Columns.Kunde, 0)
						    .ExecuteFirst();
					if (preis == null)
					{
						preis =
							wawi.Select<TPreise>()
							    .Where(Columns.Artikel, artikel.WawiId)
							    .Where(Columns.KundenGruppe, kundenGruppe.Id)
							    .Where(Columns.Shop, 0)
							    .Where(Columns.Kunde, 0)
							    .ExecuteFirst();
					}
				}

				if (preis != null)
				{
					var details =
						wawi.Select<TPreisDetail>()
						    .Where(TPreisDetail.Columns.Preis, preis.Id)
						    .Execute();
					foreach (var detail in details)
					{
						// Zero-priced tiers are skipped, so the list may miss starting quantities
						// that exist in the table.
						if ((detail != null) && (detail.NettoPreis != decimal.Zero))
						{
							result.Add(new PreisKombi
							{
								KundenGruppe = System.Convert.ToInt32(kundenGruppe.Id),
								Artikel      = System.Convert.ToInt32(artikel.WawiId),
								Shop         = 0,
								NettoPreis   = detail.NettoPreis,
								Anzahl       = detail.AnzahlAb,
							});
						}
					}

					details.Clear();
					details = null;
				}

				preis = null;
			}

			kundenGruppe = null;
			return result;
		}

		#endregion

		/// <summary>
		/// Carries one resolved net price with the group, article, shop and starting quantity it
		/// applies to.
		/// </summary>
		public class PreisKombi
		{
			#region Properties

			public int KundenGruppe { get; set; }
			public int Artikel { get; set; }
			public int Shop { get; set; }
			public decimal NettoPreis { get; set; }
			public int Anzahl { get; set; }

			#endregion
		}
	}
}
