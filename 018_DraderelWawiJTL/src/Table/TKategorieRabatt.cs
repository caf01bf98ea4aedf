/*
 * Maps tKategorieRabatt, discount rates per category, customer group and shop, stored without an
 * own ID. GetRabatt looks up one row per category for the given customer group with shop 0. It
 * returns the largest rate found, or 0 when none is found.
 */
#region using

using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

#endregion

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TKategorieRabatt : WawiTable
	{
		public TKategorieRabatt() : base(typeof (Columns))
		{
		}

		public override string TableName
		{
			get { return "tKategorieRabatt"; }
		}

		/// <summary>
		/// No ID column is registered; a row is identified by its category, customer group and shop
		/// values.
		/// </summary>
		public override bool HasId
		{
			get { return false; }
		}

		public int Kategorie
		{
			get { return GetInt32((int) Columns.Kategorie); }
			set { this[(int) Columns.Kategorie] = value; }
		}

		public int KundenGruppe
		{
			get { return GetInt32((int) Columns.KundenGruppe); }
			set { this[(int) Columns.KundenGruppe] = value; }
		}

		public int Shop
		{
			get { return GetInt32((int) Columns.Shop); }
			set { this[(int) Columns.Shop] = value; }
		}

		public float Rabatt
		{
			get { return GetSingle((int) Columns.Rabatt); }
			set { this[(int) Columns.Rabatt] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.Kategorie, "kKategorie");
			RegisterColumn((int) Columns.KundenGruppe, "kKundenGruppe");
			RegisterColumn((int) Columns.Shop, "kShop");
			RegisterColumn((int) Columns.Rabatt, "fRabatt");
		}

		#region Methods

		/// <summary>
		/// Example: categories with WawiId 3, 0 and 7, where rows give rates 5 and 10. WawiId 0 is
		/// skipped, 5 replaces 0, then 10 replaces 5, and the result is 10. An empty list returns
		/// 0, and negative rates never win because the start value is 0. A null list throws,
		/// because the loop sits outside the try.
		/// </summary>
		public static float GetRabatt(DatabaseConnector wawi, List<Kategorie> kategorien, TKundenGruppe tKundenGruppe)
		{
			var rabatt = 0f;
			foreach (var kategorie in kategorien)
			{
				try
				{
					if(kategorie.WawiId <= 0)
						continue;
					var tKategorieRabatt =
						wawi.Select<TKategorieRabatt>()
							.Where(Columns.Kategorie, kategorie.WawiId)
							.Where(Columns.Shop, 0)
							.Where(Columns.KundenGruppe, tKundenGruppe.Id)
							.ExecuteFirst();
					// A null tKundenGruppe throws here on every category that passes the WawiId
					// check. Each exception is caught, so the method then returns 0.
					if (tKategorieRabatt != null && tKategorieRabatt.Rabatt > rabatt)
						rabatt = tKategorieRabatt.Rabatt;
				}
				catch (Exception e)
				{
					//we don't know whether all ids are valid. Just ignore.
					Log.Warning(e);
				}
			}
			return rabatt;
		}

		#endregion

		public enum Columns
		{
			Kategorie,
			KundenGruppe,
			Shop,
			Rabatt
		}
	}
}
