/*
 * Maps rows of the tMerkmalWertSprache table, the per-language texts of one attribute value, to
 * typed properties, and picks the row for a shop's language, falling back to the standard
 * language. Columns gives each column its index, RegisterColumns binds those indexes to database
 * names, and every property reads and writes the row through the same index.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TMerkmalWertSprache : WawiTable
	{
		/// <summary>
		/// Member order fixes each column's index; there is no ID member, which matches HasId
		/// returning false.
		/// </summary>
		public enum Columns
		{
			MerkmalWert, Sprache, Wert, Seo, MetaTitle, MetaKeywords, MetaDescription, Beschreibung
		}

		public TMerkmalWertSprache() : base(typeof(Columns)) {}

		public override string TableName => "tMerkmalWertSprache";

		/// <summary>
		/// The row has no ID column of its own; GetLanguage finds rows by the pair kMerkmalWert and
		/// kSprache.
		/// </summary>
		public override bool HasId => false;

		public int MerkmalWert {
			get => GetInt32((int) Columns.MerkmalWert);
			set => this[(int) Columns.MerkmalWert] = value;
		}
		public int Sprache {
			get => GetInt32((int) Columns.Sprache);
			set => this[(int) Columns.Sprache] = value;
		}
		public string Wert {
			get => (string) this[(int) Columns.Wert];
			set => this[(int) Columns.Wert] = value;
		}
		public string Seo {
			get => (string) this[(int) Columns.Seo];
			set => this[(int) Columns.Seo] = value;
		}
		public string MetaTitle {
			get => (string) this[(int) Columns.MetaTitle];
			set => this[(int) Columns.MetaTitle] = value;
		}
		public string MetaKeywords {
			get => (string) this[(int) Columns.MetaKeywords];
			set => this[(int) Columns.MetaKeywords] = value;
		}
		public string MetaDescription {
			get => (string) this[(int) Columns.MetaDescription];
			set => this[(int) Columns.MetaDescription] = value;
		}
		public string Beschreibung {
			get => (string) this[(int) Columns.Beschreibung];
			set => this[(int) Columns.Beschreibung] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.MerkmalWert, "kMerkmalWert");
			RegisterColumn((int) Columns.Sprache, "kSprache");
			RegisterColumn((int) Columns.Wert, "cWert");
			RegisterColumn((int) Columns.Seo, "cSeo");
			RegisterColumn((int) Columns.MetaTitle, "cMetaTitle");
			RegisterColumn((int) Columns.MetaKeywords, "cMetaKeywords");
			RegisterColumn((int) Columns.MetaDescription, "cMetaDescription");
			RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
		}

		/// <summary>
		/// Returns the text row for the attribute value in the shop's configured language, else in
		/// the language marked standard in tSpracheUsed, else null. Example: shop language WawiId 2
		/// has no row for value 17, but standard language 1 does, so the second query returns the
		/// language-1 row.
		/// </summary>
		public static TMerkmalWertSprache GetLanguage(DatabaseConnector wawi, DatabaseConnector unicorn, Draderel.Common.Database.Unicorn.UShop shop, TArtikelMerkmal tArtikelMerkmal)
		{
			TMerkmalWertSprache tMerkmalWertSprache = null;

			var sprache = Draderel.Common.Database.Unicorn.SettingsConnector.LoadSettings(unicorn, shop, false).Language;

			if(sprache != null)
			{
				tMerkmalWertSprache = wawi.Select<TMerkmalWertSprache>()
					.Where(Columns.MerkmalWert, tArtikelMerkmal.MerkmalWert)
					.Where(Columns.Sprache, sprache.WawiId)
					.ExecuteFirst();
			}

			// Reached both when the shop has no language set and when its language has no row;
			// sprache is reused to hold the standard language.
			if(tMerkmalWertSprache == null)
			{
				sprache = TSpracheUsed.GetStandard(wawi);

				if(sprache != null)
				{
					tMerkmalWertSprache = wawi.Select<TMerkmalWertSprache>()
						.Where(Columns.MerkmalWert, tArtikelMerkmal.MerkmalWert)
						.Where(Columns.Sprache, sprache.WawiId)
						.ExecuteFirst();
				}
			}

			return tMerkmalWertSprache;
		}
	}
}
