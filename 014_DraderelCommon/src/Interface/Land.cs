using System;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Country of an address, with German and English name, ISO codes and EU membership.
	/// GetLand and GetLandFromIso find the countries of the fixed table below.
	/// </summary>
	[Serializable]
	public class Land
	{
		public static readonly Land DE = new Land("DE", "Deutschland", "Germany", true, "Europa", "Allemagne", "DEU", String.Empty, String.Empty, "0049") { Sprache = Sprache.Deutsch };
		public static readonly Land CH = new Land("CH", "Schweiz", "Switzerland", false, "Europa", "Suisse", "CHE", String.Empty, String.Empty, "0041") { Sprache = Sprache.Deutsch };
		public static readonly Land AU = new Land("AU", "Australien", "Australia", false, "Ozeanien", "Australie", "AUS", String.Empty, String.Empty, "0061") { Sprache = Sprache.Englisch };
		public static readonly Land US = new Land("US", "Vereinigte Staaten von Amerika", "United States", false, "Nordamerika", "États-Unis", "USA", String.Empty, String.Empty, "001") { Sprache = Sprache.Englisch };
		public static readonly Land GB = new Land("GB", "Großbritannien", "United Kingdom", false, "Europa", "Royaume-Uni", "GBR", String.Empty, String.Empty, "0044") { Sprache = Sprache.Englisch };
		public static readonly Land FR = new Land("FR", "Frankreich", "France", true, "Europa", "France", "FRA", String.Empty, String.Empty, "0033") { Sprache = Sprache.Franzoesisch };
		public static readonly Land CA = new Land("CA", "Kanada", "Canada", false, "Nordamerika", "Canada", "CAN", String.Empty, String.Empty, "001") { Sprache = Sprache.Englisch };

		/// <summary>Countries GetLand knows besides the named ones above.</summary>
		private static readonly Land[] weitere =
		{
			new Land("AT", "Österreich", "Austria", true, "Europa", "Autriche", "AUT", String.Empty, String.Empty, "0043") { Sprache = Sprache.Deutsch },
			new Land("NL", "Niederlande", "Netherlands", true, "Europa", "Pays-Bas", "NLD", String.Empty, String.Empty, "0031") { Sprache = Sprache.Niederlaendisch },
			new Land("BE", "Belgien", "Belgium", true, "Europa", "Belgique", "BEL", String.Empty, String.Empty, "0032") { Sprache = Sprache.Niederlaendisch },
			new Land("LU", "Luxemburg", "Luxembourg", true, "Europa", "Luxembourg", "LUX", String.Empty, String.Empty, "00352") { Sprache = Sprache.Franzoesisch },
			new Land("IT", "Italien", "Italy", true, "Europa", "Italie", "ITA", String.Empty, String.Empty, "0039") { Sprache = Sprache.Italienisch },
			new Land("ES", "Spanien", "Spain", true, "Europa", "Espagne", "ESP", String.Empty, String.Empty, "0034") { Sprache = Sprache.Spanisch },
			new Land("PL", "Polen", "Poland", true, "Europa", "Pologne", "POL", String.Empty, String.Empty, "0048") { Sprache = Sprache.Polnisch },
			new Land("CZ", "Tschechien", "Czech Republic", true, "Europa", "Tchéquie", "CZE", String.Empty, String.Empty, "00420") { Sprache = Sprache.Tschechisch },
			new Land("DK", "Dänemark", "Denmark", true, "Europa", "Danemark", "DNK", String.Empty, String.Empty, "0045") { Sprache = Sprache.Daenisch },
			new Land("SE", "Schweden", "Sweden", true, "Europa", "Suède", "SWE", String.Empty, String.Empty, "0046") { Sprache = Sprache.Schwedisch },
		};

		/// <param name="info1">Unnamed detail; callers pass an empty text.</param>
		/// <param name="info2">Unnamed detail; callers pass an empty text.</param>
		public Land(string iso2, string deutsch, string englisch, bool eu, string kontinent, string franzoesisch, string iso3, string info1, string info2, string vorwahl)
		{
			Iso2 = iso2;
			Deutsch = deutsch;
			Englisch = englisch;
			Eu = eu;
			Kontinent = kontinent;
			Franzoesisch = franzoesisch;
			Iso3 = iso3;
			Info1 = info1;
			Info2 = info2;
			Vorwahl = vorwahl;
		}

		public string Iso2 { get; private set; }
		public string Iso3 { get; private set; }
		public string Deutsch { get; private set; }
		public string Englisch { get; private set; }
		public string Franzoesisch { get; private set; }
		public bool Eu { get; private set; }
		public string Kontinent { get; private set; }
		public string Info1 { get; private set; }
		public string Info2 { get; private set; }
		public string Vorwahl { get; private set; }
		public Sprache Sprache { get; set; }

		private static Land[] Alle
		{
			get { return new[] { DE, CH, AU, US, GB, FR, CA }.Concat(weitere).ToArray(); }
		}

		/// <summary>
		/// Finds a country by ISO code (two or three letters) or by its German, English or French
		/// name, ignoring case and surrounding spaces; null when none matches.
		/// </summary>
		public static Land GetLand(string name)
		{
			if (!name.HasContent())
			{
				return null;
			}
			string needle = name.Trim();
			return GetLandFromIso(needle) ?? Alle.FirstOrDefault(land =>
				string.Equals(land.Deutsch, needle, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(land.Englisch, needle, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(land.Franzoesisch, needle, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Finds a country by its two- or three-letter ISO code; null when none matches.
		/// </summary>
		public static Land GetLandFromIso(string iso)
		{
			if (!iso.HasContent())
			{
				return null;
			}
			string needle = iso.Trim();
			return Alle.FirstOrDefault(land =>
				string.Equals(land.Iso2, needle, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(land.Iso3, needle, StringComparison.OrdinalIgnoreCase));
		}

		public override string ToString()
		{
			return Deutsch;
		}
	}
}
