/*
 * Defines the fixed set of languages as shared static instances, each with a Wawi id, German name,
 * three-letter and two-letter ISO code and a culture. Equality and hashing depend on the
 * three-letter code alone. Find resolves free text to one of these instances by reflecting over
 * the public fields. The input's length decides whether it compares the two-letter code, the
 * three-letter code or the name.
 */
using System;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Interface {
	[Serializable]
	public class Sprache : WawiObject {

		/// <summary>
		/// Each preset is one shared instance with public setters, so a change to any of its
		/// properties is seen by every caller; Standard stays false in all of them.
		/// </summary>
		public static readonly Sprache Daenisch = new Sprache { 
			WawiId = 1,
			Name = "Dänisch", 
			Iso = "dan", 
			Iso2 = "da",
			Cultur = new System.Globalization.CultureInfo("da-DK") 
		};

		public static readonly Sprache Deutsch = new Sprache { 
			WawiId = 2,
			Name = "Deutsch", 
			Iso = "ger", 
			Iso2 = "de", 
			Cultur = new System.Globalization.CultureInfo("de-DE") 
		};
		
		public static readonly Sprache Englisch = new Sprache { 
			WawiId = 3,
			Name = "Englisch", 
			Iso = "eng", 
			Iso2 = "en", 
			Cultur = new System.Globalization.CultureInfo("en-US") 
		};

		public static readonly Sprache Finnisch = new Sprache { 
			WawiId = 4,
			Name = "Finnisch", 
			Iso = "fin", 
			Iso2 = "fi",
			Cultur = new System.Globalization.CultureInfo("fi-FI") 
		};

		public static readonly Sprache Franzoesisch = new Sprache { 
			WawiId = 5,
			Name = "Französisch", 
			Iso = "fre", 
			Iso2 = "fr", 
			Cultur = new System.Globalization.CultureInfo("fr-FR") 
		};

		public static readonly Sprache Georgisch = new Sprache { 
			WawiId = 6,
			Name = "Georgisch", 
			Iso = "geo", 
			Iso2 = "ka", 
			Cultur = new System.Globalization.CultureInfo("ka-GE") 
		};

		public static readonly Sprache Griechisch = new Sprache { 
			WawiId = 7,
			Name = "Griechisch", 
			Iso = "gre", 
			Iso2 = "el", 
			Cultur = new System.Globalization.CultureInfo("el-GR") 
		};

		public static readonly Sprache Irisch = new Sprache { 
			WawiId = 8,
			Name = "Irisch", 
			Iso = "gle", 
			Iso2 = "ga", 
			Cultur = new System.Globalization.CultureInfo("en-IE") 
		};

		public static readonly Sprache Islaendisch = new Sprache { 
			WawiId = 9,
			Name = "Isländisch", 
			Iso = "ice", 
			Iso2 = "is", 
			Cultur = new System.Globalization.CultureInfo("is-IS") 
		};

		public static readonly Sprache Italienisch = new Sprache { 
			WawiId = 10,
			Name = "Italienisch", 
			Iso = "ita", 
			Iso2 = "it", 
			Cultur = new System.Globalization.CultureInfo("it-IT") 
		};

		public static readonly Sprache Kroatisch = new Sprache { 
			WawiId = 11,
			Name = "Kroatisch", 
			Iso = "scr", 
			Iso2 = "hr", 
			Cultur = new System.Globalization.CultureInfo("hr-HR") 
		};

		public static readonly Sprache Niederlaendisch = new Sprache { 
			WawiId = 12,
			Name = "Niederländisch", 
			Iso = "dut", 
			Iso2 = "nl", 
			Cultur = new System.Globalization.CultureInfo("nl-NL") 
		};

		public static readonly Sprache Norwegisch = new Sprache { 
			WawiId = 13,
			Name = "Norwegisch", 
			Iso = "nor", 
			Iso2 = "no", 
			Cultur = new System.Globalization.CultureInfo("nb-NO") 
		};

		public static readonly Sprache Polnisch = new Sprache { 
			WawiId = 14,
			Name = "Polnisch", 
			Iso = "pol", 
			Iso2 = "pl", 
			Cultur = new System.Globalization.CultureInfo("pl-PL") 
		};

		public static readonly Sprache Portugiesisch = new Sprache { 
			WawiId = 15,
			Name = "Portugiesisch", 
			Iso = "por", 
			Iso2 = "pt", 
			Cultur = new System.Globalization.CultureInfo("pt-PT") 
		};

		public static readonly Sprache Russisch = new Sprache { 
			WawiId = 16,
			Name = "Russisch", 
			Iso = "rus", 
			Iso2 = "ru", 
			Cultur = new System.Globalization.CultureInfo("ru-RU") 
		};

		public static readonly Sprache Schwedisch = new Sprache { 
			WawiId = 17,
			Name = "Schwedisch", 
			Iso = "swe", 
			Iso2 = "sv", 
			Cultur = new System.Globalization.CultureInfo("sv-SE") 
		};

		public static readonly Sprache Slowakisch = new Sprache { 
			WawiId = 18,
			Name = "Slowakisch", 
			Iso = "slo", 
			Iso2 = "sk", 
			Cultur = new System.Globalization.CultureInfo("sk-SK") 
		};

		public static readonly Sprache Slowenisch = new Sprache { 
			WawiId = 19,
			Name = "Slowenisch", 
			Iso = "slv", 
			Iso2 = "sl", 
			Cultur = new System.Globalization.CultureInfo("sl-SI") 
		};

		public static readonly Sprache Spanisch = new Sprache { 
			WawiId = 20,
			Name = "Spanisch", 
			Iso = "spa", 
			Iso2 = "es", 
			Cultur = new System.Globalization.CultureInfo("es-ES") 
		};

		public static readonly Sprache Tschechisch = new Sprache { 
			WawiId = 21,
			Name = "Tschechisch", 
			Iso = "cze", 
			Iso2 = "cs", 
			Cultur = new System.Globalization.CultureInfo("cs-CZ") 
		};

		public static readonly Sprache Tuerkisch = new Sprache { 
			WawiId = 22,
			Name = "Türkisch", 
			Iso = "tur", 
			Iso2 = "tr", 
			Cultur = new System.Globalization.CultureInfo("tr-TR") 
		};

		public static readonly Sprache Ukrainisch = new Sprache { 
			WawiId = 23,
			Name = "Ukrainisch", 
			Iso = "ukr", 
			Iso2 = "uk", 
			Cultur = new System.Globalization.CultureInfo("uk-UA") 
		};

		public static readonly Sprache Ungarisch = new Sprache { 
			WawiId = 24,
			Name = "Ungarisch", 
			Iso = "hun", 
			Iso2 = "hu", 
			Cultur = new System.Globalization.CultureInfo("hu-HU") 
		};

		public static readonly Sprache Weissrussisch = new Sprache { 
			WawiId = 25,
			Name = "Weißrussisch", 
			Iso = "bel", 
			Iso2 = "be", 
			Cultur = new System.Globalization.CultureInfo("be-BY") 
		};

		public static readonly Sprache Rumaenisch = new Sprache { 
			WawiId = 26,
			Name = "Rumänisch", 
			Iso = "rum", 
			Iso2 = "ro", 
			Cultur = new System.Globalization.CultureInfo("ro-RO") 
		};
		
		/// <summary>
		/// German display name, which Find compares in lower case for inputs longer than three
		/// characters.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Three-letter code used by Equals, GetHashCode and three-character lookups in Find.
		/// </summary>
		public string Iso { get; set; }
		/// <summary>
		/// Two-letter code matched by two-character lookups in Find.
		/// </summary>
		public string Iso2 { get; set; }
		public bool Standard { get; set; }
		public System.Globalization.CultureInfo Cultur { get; set; }

		/// <summary>
		/// Delegates to the typed overload, so any non-Sprache argument compares unequal.
		/// </summary>
		public override bool Equals(object obj) {
			return this.Equals(obj as Sprache);
		}
		/// <summary>
		/// Hashes the same Iso that Equals compares, keeping equal objects in one bucket; a null
		/// Iso hashes to 0.
		/// </summary>
		public override int GetHashCode() {
			return Iso == null ? 0 : Iso.GetHashCode();
		}
		/// <summary>
		/// Case-sensitive on Iso and ignores every other property, so two instances with "ger" are
		/// equal even with different names. An instance whose Iso is null is not equal even to
		/// itself.
		/// </summary>
		public bool Equals(Sprache obj) {
			return Iso != null && obj != null && Iso.Equals(obj.Iso);
		}

		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// Returns null instead of throwing when nothing matches or the lookup fails.
		/// </summary>
		public static Sprache Find(string needle) {
			// Rejects input for which HasContent is false, and single characters, before any other
			// work.
			if (!needle.HasContent() || needle.Length == 1 ) {
				return null;
			}
			try {

				// Trimming happens after the length check above, so " d" passes it, shrinks to
				// "d", matches no branch below and ends in null.
				needle = needle.ToLower().Trim();
				if (needle.Length == 2) {
					// GetFields with no flags lists the public fields, which here are the static
					// presets, so GetValue(null) reads each instance. E.g. "DE" becomes "de" and
					// returns Deutsch.
					foreach (var field in typeof(Sprache).GetFields()) {
						// An exception from one field is swallowed, so the search moves on to the
						// next field.
						try {
							var wert = field.GetValue(null);
							if ( wert != null ) {
								var sprache = wert as Sprache;
								if ( sprache != null && sprache.Iso2.ToLower().Equals(needle) ) {
									return sprache;
								}
							}
						} catch { }
					}
					return null;
				}

				// Three characters are matched against Iso, e.g. "ger" returns Deutsch.
				if (needle.Length==3) {
					foreach (var field in typeof(Sprache).GetFields()) {
						try {
							var wert = field.GetValue(null);
							if ( wert != null ) {
								var sprache = wert as Sprache;
								if ( sprache != null && sprache.Iso.ToLower().Equals(needle) ) {
									return sprache;
								}
							}
						} catch { }
					}
					return null;
				}

				// Longer input is compared with the lower-cased Name, so "Deutsch" finds Deutsch
				// while an English name such as "German" finds nothing.
				if ( needle.Length > 3) {
					foreach (var field in typeof(Sprache).GetFields()) {
						try {
							var wert = field.GetValue(null);
							if ( wert != null ) {
								var sprache = wert as Sprache;
								if ( sprache != null && sprache.Name.ToLower().Equals(needle) ) {
									return sprache;
								}
							}
						} catch { }
					}
					return null;
				}
			} catch (Exception e) {
				Log.Warning(e);
			}
			return null;
		}
	}
}
