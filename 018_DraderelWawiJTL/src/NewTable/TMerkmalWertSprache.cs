/*
 * Maps one language-specific text row of a feature value and picks the row that fits a shop.
 * GetLanguage first asks the shop settings for their language and looks for that language's text;
 * if none is found it retries with the standard language from TSpracheUsed. Both queries filter on
 * the same MerkmalWert key from the given TArtikelMerkmal.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TMerkmalWertSprache : WawiTable
	{
		public enum Columns
		{
			MerkmalWert,
			Sprache,
			Wert,
			Seo,
			MetaTitle,
			MetaKeywords,
			MetaDescription,
			Beschreibung
		}

		public TMerkmalWertSprache() : base(typeof(Columns)) { }

		public override string TableName => "tMerkmalWertSprache";
		/// <summary>
		/// No own key column; MerkmalWert and Sprache together pick a row.
		/// </summary>
		public override bool HasId => false;

		public int MerkmalWert
		{
			get { return GetInt32((int)Columns.MerkmalWert); }
			set { this[(int)Columns.MerkmalWert] = value; }
		}

		public int Sprache
		{
			get { return GetInt32((int)Columns.Sprache); }
			set { this[(int)Columns.Sprache] = value; }
		}

		public string Wert
		{
			get { return (string)this[(int)Columns.Wert]; }
			set { this[(int)Columns.Wert] = value; }
		}

		public string Seo
		{
			get { return (string)this[(int)Columns.Seo]; }
			set { this[(int)Columns.Seo] = value; }
		}

		public string MetaTitle
		{
			get { return (string)this[(int)Columns.MetaTitle]; }
			set { this[(int)Columns.MetaTitle] = value; }
		}

		public string MetaKeywords
		{
			get { return (string)this[(int)Columns.MetaKeywords]; }
			set { this[(int)Columns.MetaKeywords] = value; }
		}

		public string MetaDescription
		{
			get { return (string)this[(int)Columns.MetaDescription]; }
			set { this[(int)Columns.MetaDescription] = value; }
		}

		public string Beschreibung
		{
			get { return (string)this[(int)Columns.Beschreibung]; }
			set { this[(int)Columns.Beschreibung] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.MerkmalWert,      "kMerkmalWert");
			RegisterColumn((int)Columns.Sprache,          "kSprache");
			RegisterColumn((int)Columns.Wert,             "cWert");
			RegisterColumn((int)Columns.Seo,              "cSeo");
			RegisterColumn((int)Columns.MetaTitle,        "cMetaTitle");
			RegisterColumn((int)Columns.MetaKeywords,     "cMetaKeywords");
			RegisterColumn((int)Columns.MetaDescription,  "cMetaDescription");
			RegisterColumn((int)Columns.Beschreibung,     "cBeschreibung");
		}

		#region Methods

		/// <summary>
		/// Returns null only when neither the shop language nor the standard language has a row for
		/// the value.
		/// </summary>
		public static TMerkmalWertSprache GetLanguage(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikelMerkmal tArtikelMerkmal)
		{
			TMerkmalWertSprache result = null;
			// LoadSettings is called with false for this shop; when its Language is null, the
			// shop-language lookup is skipped and the standard language is tried directly.
			var sprache = SettingsConnector.LoadSettings(unicorn, shop, false).Language;
			if (sprache != null)
			{
				result =
					wawi.Select<TMerkmalWertSprache>()
					    .Where(Columns.MerkmalWert, tArtikelMerkmal.MerkmalWert)
					    .Where(Columns.Sprache, sprache.WawiId)
					    .ExecuteFirst();
			}

			// Also reached when the shop language exists but has no text for this value, e.g. shop
			// language 2 without a row while standard language 1 has one gives the row for
			// language 1.
			if (result == null)
			{
				// sprache is reused, so after this point it refers to the standard language, not
				// the shop's.
				sprache = TSpracheUsed.GetStandard(wawi);
				if (sprache != null)
				{
					result =
						wawi.Select<TMerkmalWertSprache>()
						    .Where(Columns.MerkmalWert, tArtikelMerkmal.MerkmalWert)
						    .Where(Columns.Sprache, sprache.WawiId)
						    .ExecuteFirst();
				}
			}

			return result;
		}

		#endregion
	}
}
