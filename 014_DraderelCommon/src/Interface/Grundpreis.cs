/*
 * Parses a free-text package size such as "500 g" or "2,5 kg" into a unit and a total quantity,
 * and formats a price per base quantity from it. Create splits the text into a numeric factor
 * (GetUnitNumber) and a unit name (GetUnit). It multiplies the given volume by that factor,
 * rejects packaging, time and work-effort names and non-positive volumes through the two IsValid
 * overloads, and resolves the name to a Unit through MapUnit. MapUnit reads the shared static name
 * table that the static constructor fills once through InitMapping, trying an exact key first and
 * a best-scoring fuzzy match second. GetCompleteString then turns a price into a per-unit or
 * per-100-units text using GetEinheitAbkürzung.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Enums;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Serializable covers the instance data only, the backing fields of Unit and Volume; the
	/// static name table is not part of a serialized object.
	/// </summary>
	[Serializable]
	public class Grundpreis
	{
		/// <summary>
		/// Maps unit spellings to units, compared case-sensitively by the default string comparer.
		/// InitMapping writes it from the static constructor, and MapUnit then reads it under a
		/// lock on this same object.
		/// </summary>
		private static readonly Dictionary<String, Unit> mapping;

		/// <summary>
		/// Set only in Create, from the name that MapUnit resolves.
		/// </summary>
		public Unit Unit
		{
			get;
			private set;
		}

		/// <summary>
		/// Total quantity in Unit: the volume passed to Create times the number found in the unit
		/// text, rounded to four decimals. Create returns only instances where this is above zero,
		/// and GetCompleteString divides by it.
		/// </summary>
		public Double Volume
		{
			get;
			private set;
		}

		/// <summary>
		/// Base quantity the price is stated for: 100 when Volume lies strictly between 100 and
		/// 1000, else 1. For example 250 gives 100 (price per 100 g), while exactly 100, exactly
		/// 1000, 50 or 1500 give 1.
		/// </summary>
		public Int32 UnitMultiForBezug
		{
			get
			{
				if (Volume < 1000 && Volume > 100)
				{
					return 100;
				}

				return 1;
			}
		}

		/// <summary>
		/// Runs once before the class is first used, so the table is complete before Create or
		/// MapUnit can read it.
		/// </summary>
		static Grundpreis()
		{
			mapping = new Dictionary<String, Unit>();

			InitMapping();
		}

		/// <summary>
		/// Builds the base price text: the price divided by Volume and scaled to UnitMultiForBezug
		/// units, then the currency's ISO text, a slash, the factor if above 1, and the
		/// abbreviation. Trace: preis 2.50, Volume 250, Unit Gramm gives factor 100, value 2.5 /
		/// 250 = 0.01, times 100 = 1, so "1" + ISO text + " / 100g". With Volume 2 and Unit Liter
		/// the factor is 1, the value is 1.25, and the text ends in " / l".
		/// </summary>
		public String GetCompleteString(Decimal preis, Waehrung waehrung)
		{
			// The Double result is neither rounded nor given fixed decimals, and String.Format
			// renders it with the current culture.
			Double value = (Double)preis;

			String einheit = GetEinheitAbkürzung();

			// Units that GetEinheitAbkürzung does not list fall back to the name of the enum
			// member.
			if (!einheit.HasContent())
			{
				einheit = Unit.ToString();
			}

			// Gives the price of a single unit; for example 2.50 over 250 g is 0.01 per g.
			value /= Volume;

			// With a factor of 100 the single-unit price becomes the price for 100 units, e.g.
			// 0.01 per g becomes 1 per 100 g; with a factor of 1 nothing changes.
			if (UnitMultiForBezug > 1)
			{
				value *= UnitMultiForBezug;
			}

			// The factor is printed only when it is above 1, so a factor of 1 shows just the unit,
			// as in " / kg".
			return String.Format("{0}{1} / {2}{3}", value, waehrung.ToIso(), UnitMultiForBezug > 1 ? UnitMultiForBezug.ToString() : String.Empty, einheit);
		}

		/// <summary>
		/// Returns null when the text is empty after trimming, when the unit name is rejected, or
		/// when the resulting volume is not above zero. Trace: "500ml" with volume 1 yields the
		/// name "ml", number 500, volume 500 and Unit.Milliliter; "2,5 kg" with volume 2 yields
		/// "kg", number 2.5 where the culture reads ',' as the decimal separator, volume 5 and
		/// Unit.KiloGramm.
		/// </summary>
		public static Grundpreis Create(String unit, Double volume)
		{
			// Lowercasing first lets MapUnit's case-sensitive exact lookup hit the lowercase keys,
			// and it matches the lowercase entries of the IsValid word list.
			unit = unit.ToLower().Trim();

			if (unit.HasContent())
			{
				// GetUnit can return a name with surrounding spaces, e.g. " kg" from "2,5 kg";
				// trimming makes it comparable to the exponent names below and to the table keys.
				String einheit = GetUnit(unit).Trim();

				// Takes the first number anywhere in the text, including one after the name: "kg
				// 2" also gives the factor 2.
				Double? einheitNumber = GetUnitNumber(unit);

				// For area and volume units written without a leading amount, the digit in "m2" or
				// "cm3" is the exponent and not an amount. The factor is forced to 1 so "m2" does not
				// double the volume.
				if (einheitNumber != null && (unit[0] < 48 || 57 < unit[0]) && unit[0] != ',' && unit[0] != '.')
				{
					// This list is checked only when the text starts with a non-number character.
					// So "10 m2" keeps its factor 10, "m2" alone gets 1, and "kg 2", whose name is
					// not in this list, keeps its factor 2.
					if (einheit.Equals("mm2") ||
						einheit.Equals("cm2") ||
						einheit.Equals("dm2") ||
						einheit.Equals("m2") ||
						einheit.Equals("mm3") ||
						einheit.Equals("cm3") ||
						einheit.Equals("dm3") ||
						einheit.Equals("m3"))
					{
						einheitNumber = 1;
					}
				}

				// Without a number in the text, the volume is used as passed.
				if (einheitNumber != null)
				{
					// The product is rounded to four decimal places, with midpoints rounded away
					// from zero.
					volume = Math.Round(volume * einheitNumber.Value, 4, MidpointRounding.AwayFromZero);
				}

				// Both checks must pass. An empty name, as from a text of only digits such as
				// "500", passes the name check and reaches MapUnit's fuzzy step, while a zero or
				// negative volume always leads to null.
				if (IsValid(einheit) && IsValid(volume))
				{
					return new Grundpreis() { Unit = MapUnit(einheit), Volume = volume };
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the unit name from the text. Spelled-out exponent forms of the metric area and
		/// volume units are normalised to "mm2" ... "m3" first. Otherwise the result starts at the
		/// first character that is neither a digit nor ',' or '.'. If the text from there is such an
		/// exponent form, it is normalised as well; else the result ends before the next digit.
		/// For example, "2,5 kg" gives " kg", which the caller trims. Returns an empty string when
		/// no such character exists.
		/// </summary>
		private static String GetUnit(String unit)
		{
			// Each group compares the whole trimmed text with the eight spellings of one exponent
			// unit: digit, caret or superscript, with or without spaces. A text with a number in
			// front, such as "10 m2", fails here and is matched in the recursive call on " m2".
			if (unit.Trim().ToLower().Equals("mm2") ||
				unit.Trim().ToLower().Equals("mm^2") ||
				unit.Trim().ToLower().Equals("mm²") ||
				unit.Trim().ToLower().Equals("mm 2") ||
				unit.Trim().ToLower().Equals("mm ²") ||
				unit.Trim().ToLower().Equals("mm ^2") ||
				unit.Trim().ToLower().Equals("mm^ 2") ||
				unit.Trim().ToLower().Equals("mm ^ 2"))
			{
				return "mm2";
			}
			else if (unit.Trim().ToLower().Equals("cm2") ||
				unit.Trim().ToLower().Equals("cm^2") ||
				unit.Trim().ToLower().Equals("cm²") ||
				unit.Trim().ToLower().Equals("cm 2") ||
				unit.Trim().ToLower().Equals("cm ²") ||
				unit.Trim().ToLower().Equals("cm ^2") ||
				unit.Trim().ToLower().Equals("cm^ 2") ||
				unit.Trim().ToLower().Equals("cm ^ 2"))
			{
				return "cm2";
			}
			else if (unit.Trim().ToLower().Equals("dm2") ||
				unit.Trim().ToLower().Equals("dm^2") ||
				unit.Trim().ToLower().Equals("dm²") ||
				unit.Trim().ToLower().Equals("dm 2") ||
				unit.Trim().ToLower().Equals("dm ²") ||
				unit.Trim().ToLower().Equals("dm ^2") ||
				unit.Trim().ToLower().Equals("dm^ 2") ||
				unit.Trim().ToLower().Equals("dm ^ 2"))
			{
				return "dm2";
			}
			else if (unit.Trim().ToLower().Equals("m2") ||
				unit.Trim().ToLower().Equals("m^2") ||
				unit.Trim().ToLower().Equals("m²") ||
				unit.Trim().ToLower().Equals("m 2") ||
				unit.Trim().ToLower().Equals("m ²") ||
				unit.Trim().ToLower().Equals("m ^2") ||
				unit.Trim().ToLower().Equals("m^ 2") ||
				unit.Trim().ToLower().Equals("m ^ 2"))
			{
				return "m2";
			}
			else if (unit.Trim().ToLower().Equals("mm3") ||
				unit.Trim().ToLower().Equals("mm^3") ||
				unit.Trim().ToLower().Equals("mm³") ||
				unit.Trim().ToLower().Equals("mm 3") ||
				unit.Trim().ToLower().Equals("mm ³") ||
				unit.Trim().ToLower().Equals("mm ^3") ||
				unit.Trim().ToLower().Equals("mm^ 3") ||
				unit.Trim().ToLower().Equals("mm ^ 3"))
			{
				return "mm3";
			}
			else if (unit.Trim().ToLower().Equals("cm3") ||
				unit.Trim().ToLower().Equals("cm^3") ||
				unit.Trim().ToLower().Equals("cm³") ||
				unit.Trim().ToLower().Equals("cm 3") ||
				unit.Trim().ToLower().Equals("cm ³") ||
				unit.Trim().ToLower().Equals("cm ^3") ||
				unit.Trim().ToLower().Equals("cm^ 3") ||
				unit.Trim().ToLower().Equals("cm ^ 3"))
			{
				return "cm3";
			}
			else if (unit.Trim().ToLower().Equals("dm3") ||
				unit.Trim().ToLower().Equals("dm^3") ||
				unit.Trim().ToLower().Equals("dm³") ||
				unit.Trim().ToLower().Equals("dm 3") ||
				unit.Trim().ToLower().Equals("dm ³") ||
				unit.Trim().ToLower().Equals("dm ^3") ||
				unit.Trim().ToLower().Equals("dm^ 3") ||
				unit.Trim().ToLower().Equals("dm ^ 3"))
			{
				return "dm3";
			}
			else if (unit.Trim().ToLower().Equals("m3") ||
				unit.Trim().ToLower().Equals("m^3") ||
				unit.Trim().ToLower().Equals("m³") ||
				unit.Trim().ToLower().Equals("m 3") ||
				unit.Trim().ToLower().Equals("m ³") ||
				unit.Trim().ToLower().Equals("m ^3") ||
				unit.Trim().ToLower().Equals("m^ 3") ||
				unit.Trim().ToLower().Equals("m ^ 3"))
			{
				return "m3";
			}

			var characters = unit.ToCharArray();

			Int32 indexFirstChar = -1;
			Int32 indexLastChar = characters.Length;

			// Finds the start of the name, the first character outside '0' to '9' that is not ','
			// or '.', and stops at the first digit after it. Spaces, '²', '^' and quote marks
			// count as name characters.
			for (Int32 i = 0; i < characters.Length; i++)
			{
				if (characters[i] < 48 || 57 < characters[i])
				{
					if (indexFirstChar < 0 && characters[i] != ',' && characters[i] != '.')
					{
						indexFirstChar = i;
					}
				}
				else
				{
					if (indexFirstChar >= 0)
					{
						indexLastChar = i;
						break;
					}
				}
			}

			// When every character is a digit, ',' or '.', as in "500" or "1,5", no name start is
			// found and the result is empty.
			if (0 > indexFirstChar || indexFirstChar >= indexLastChar || indexLastChar > characters.Length)
			{
				return String.Empty;
			}

			// Text with a leading number is handled again from the name start, so the exponent
			// checks see " m2" and not "10 m2". That substring begins with a name character, so
			// the nested call either matches an exponent form or takes its name from index 0; it
			// never recurses again.
			if (indexFirstChar > 0)
			{
				return GetUnit(unit.Substring(indexFirstChar));
			}

			// Here the name starts at index 0 and runs up to the next digit or to the end: "kg 2"
			// gives "kg " and "ml" gives "ml".
			return unit.Substring(indexFirstChar, (indexLastChar - indexFirstChar));
		}

		/// <summary>
		/// Returns the first run of digits and separators in the text as a number, or null when
		/// there is none or it does not parse. Every '.' is first replaced by ',', so "2.5 kg" and
		/// "2,5 kg" both give the string "2,5", which Double.Parse reads with the current culture.
		/// </summary>
		private static Double? GetUnitNumber(String unit)
		{
			unit = unit.Replace('.', ',');

			var characters = unit.ToCharArray();

			Int32 indexFirstChar = -1;
			Int32 indexLastChar = characters.Length;

			for (Int32 i = 0; i < characters.Length; i++)
			{
				// Unlike GetUnit, separators count as part of the run here, and the run ends at
				// the first other character: "1,5 l" gives "1,5" and "10 m2" gives "10".
				if ((48 <= characters[i] && characters[i] <= 57) || characters[i] == ',')
				{
					if (indexFirstChar < 0)
					{
						indexFirstChar = i;
					}
				}
				else
				{
					if (indexFirstChar >= 0)
					{
						indexLastChar = i;
						break;
					}
				}
			}

			if (0 <= indexFirstChar && indexFirstChar < indexLastChar && indexLastChar <= characters.Length)
			{
				String number = unit.Substring(indexFirstChar, (indexLastChar - indexFirstChar));

				// A run such as a lone "," is not a number; the caught exceptions turn such
				// failures into null, so Create keeps the volume unchanged.
				try
				{
					return Double.Parse(number);
				}
				catch (ArgumentException) { }
				catch (FormatException) { }
				catch (OverflowException) { }
			}

			return null;
		}

		/// <summary>
		/// Only values above zero pass; NaN also fails, because every comparison with NaN is false.
		/// </summary>
		private static Boolean IsValid(Double volume)
		{
			return volume > 0;
		}

		/// <summary>
		/// Rejects units that describe packaging, time, or work effort rather than a measurable
		/// quantity. Contains matches anywhere in the name. This means the short entries such as
		/// "ae", "wo", "wt" and "tag" also reject every longer name that includes those letters,
		/// while "h" and "at" only reject the whole name. Once a shorter entry matches, the longer forms after it are never reached, but
		/// the result is the same. An empty name passes.
		/// </summary>
		private static Boolean IsValid(String unit)
		{
			// The name arrives lowercased from Create, so only lowercase entries are listed;
			// entity forms such as "gl&auml;ser" are compared literally as text, not decoded.
			if (unit.Contains("paar"))
			{
				return false;
			}
			else if (unit.Contains("paare"))
			{
				return false;
			}
			else if (unit.Contains("teile"))
			{
				return false;
			}
			else if (unit.Contains("teil"))
			{
				return false;
			}
			else if (unit.Contains("rolle"))
			{
				return false;
			}
			else if (unit.Contains("rollen"))
			{
				return false;
			}
			else if (unit.Contains("eimer"))
			{
				return false;
			}
			else if (unit.Contains("löffel"))
			{
				return false;
			}
			else if (unit.Contains("kelle"))
			{
				return false;
			}
			else if (unit.Contains("kellen"))
			{
				return false;
			}
			else if (unit.Contains("glas"))
			{
				return false;
			}
			else if (unit.Contains("gläser"))
			{
				return false;
			}
			else if (unit.Contains("glaser"))
			{
				return false;
			}
			else if (unit.Contains("glaeser"))
			{
				return false;
			}
			else if (unit.Contains("gl&auml;ser"))
			{
				return false;
			}
			else if (unit.Contains("flasche"))
			{
				return false;
			}
			else if (unit.Contains("flaschen"))
			{
				return false;
			}
			else if (unit.Contains("blister"))
			{
				return false;
			}
			else if (unit.Contains("palette"))
			{
				return false;
			}
			else if (unit.Contains("paletten"))
			{
				return false;
			}
			else if (unit.Contains("karton"))
			{
				return false;
			}
			else if (unit.Contains("kartons"))
			{
				return false;
			}
			else if (unit.Contains("kartonagen"))
			{
				return false;
			}
			else if (unit.Contains("paket"))
			{
				return false;
			}
			else if (unit.Contains("pakete"))
			{
				return false;
			}
			else if (unit.Contains("päckchen"))
			{
				return false;
			}
			else if (unit.Contains("packchen"))
			{
				return false;
			}
			else if (unit.Contains("paeckchen"))
			{
				return false;
			}
			else if (unit.Contains("p&auml;ckchen"))
			{
				return false;
			}
			else if (unit.Contains("vpe"))
			{
				return false;
			}
			else if (unit.Contains("vpe."))
			{
				return false;
			}
			else if (unit.Contains("verpackungseinheit"))
			{
				return false;
			}
			else if (unit.Contains("verpackungs einheit"))
			{
				return false;
			}
			else if (unit.Contains("verpackungseinheiten"))
			{
				return false;
			}
			else if (unit.Contains("verpackungs einheiten"))
			{
				return false;
			}
			else if (unit.Contains("packing unit"))
			{
				return false;
			}
			else if (unit.Contains("packaging unit"))
			{
				return false;
			}
			else if (unit.Contains("packing units"))
			{
				return false;
			}
			else if (unit.Contains("packaging units"))
			{
				return false;
			}
			else if (unit.Contains("stunde"))
			{
				return false;
			}
			else if (unit.Contains("stunden"))
			{
				return false;
			}
			else if (unit.Contains("minute"))
			{
				return false;
			}
			else if (unit.Contains("minuten"))
			{
				return false;
			}
			else if (unit.Contains("sekunde"))
			{
				return false;
			}
			else if (unit.Contains("sekunden"))
			{
				return false;
			}
			else if (unit.Contains("tag"))
			{
				return false;
			}
			else if (unit.Contains("tage"))
			{
				return false;
			}
			else if (unit.Contains("day"))
			{
				return false;
			}
			else if (unit.Contains("days"))
			{
				return false;
			}
			else if (unit.Contains("woche"))
			{
				return false;
			}
			else if (unit.Contains("wochen"))
			{
				return false;
			}
			else if (unit.Contains("week"))
			{
				return false;
			}
			else if (unit.Contains("weeks"))
			{
				return false;
			}
			else if (unit.Contains("monat"))
			{
				return false;
			}
			else if (unit.Contains("monate"))
			{
				return false;
			}
			else if (unit.Contains("month"))
			{
				return false;
			}
			else if (unit.Contains("months"))
			{
				return false;
			}
			else if (unit.Contains("jahr"))
			{
				return false;
			}
			else if (unit.Contains("jahre"))
			{
				return false;
			}
			else if (unit.Contains("year"))
			{
				return false;
			}
			else if (unit.Contains("years"))
			{
				return false;
			}
			else if (unit.Equals("h"))
			{
				return false;
			}
			else if (unit.Contains("hour"))
			{
				return false;
			}
			else if (unit.Contains("hr"))
			{
				return false;
			}
			else if (unit.Equals("at"))
			{
				return false;
			}
			else if (unit.Contains("ae"))
			{
				return false;
			}
			else if (unit.Contains("arbeitseinheit"))
			{
				return false;
			}
			else if (unit.Contains("arbeits einheit"))
			{
				return false;
			}
			else if (unit.Contains("arbeits einheiten"))
			{
				return false;
			}
			else if (unit.Contains("arbeitseinheiten"))
			{
				return false;
			}
			else if (unit.Contains("work unit"))
			{
				return false;
			}
			else if (unit.Contains("working unit"))
			{
				return false;
			}
			else if (unit.Contains("wo"))
			{
				return false;
			}
			else if (unit.Contains("wochentag"))
			{
				return false;
			}
			else if (unit.Contains("wochen tag"))
			{
				return false;
			}
			else if (unit.Contains("wochentage"))
			{
				return false;
			}
			else if (unit.Contains("wochen tage"))
			{
				return false;
			}
			else if (unit.Contains("wt"))
			{
				return false;
			}
			else if (unit.Contains("arbeitstag"))
			{
				return false;
			}
			else if (unit.Contains("arbeits tag"))
			{
				return false;
			}
			else if (unit.Contains("arbeitstage"))
			{
				return false;
			}
			else if (unit.Contains("arbeits tage"))
			{
				return false;
			}
			else if (unit.Contains("viertelstunde"))
			{
				return false;
			}
			else if (unit.Contains("zehnminuten"))
			{
				return false;
			}
			else if (unit.Contains("viertel stunde"))
			{
				return false;
			}
			else if (unit.Contains("zehn minuten"))
			{
				return false;
			}
			else if (unit.Contains("einheit"))
			{
				return false;
			}
			else if (unit.Contains("einheiten"))
			{
				return false;
			}
			else if (unit.Contains("unit"))
			{
				return false;
			}
			else if (unit.Contains("units"))
			{
				return false;
			}

			// Every name not caught above is accepted, including unknown ones, which MapUnit then
			// resolves by closest match.
			return true;
		}

		/// <summary>
		/// Resolves a unit name in two steps while holding the lock on the shared table. The first
		/// step is an exact, case-sensitive key lookup. The second scans every key and keeps the
		/// one with the highest score from MyStringComparer.IsEqual. The scan always picks some
		/// key, so a name with a best score of 0 still gets a unit.
		/// </summary>
		private static Unit MapUnit(String unitName)
		{
			lock (mapping)
			{
				//1. Versuch: Direkte Suche nach dem Namen:
				if (mapping.ContainsKey(unitName))
				{
					return mapping[unitName];
				}

				//2. Versuch:
				var comparer = new MyStringComparer();

				String bestEntry = null;

				Single bestEquality = 0;

				foreach (String key in mapping.Keys)
				{
					// The first key enumerated seeds the best score, so bestEntry is set whenever
					// the table has keys.
					if (bestEntry == null)
					{
						bestEntry = key;

						bestEquality = comparer.IsEqual(key, unitName);
					}
					else
					{
						Single testEquality = comparer.IsEqual(key, unitName);

						// Only a strictly greater score wins, so on a tie the earlier key stays
						// and the outcome follows the dictionary's enumeration order.
						if (testEquality > bestEquality)
						{
							bestEntry = key;

							bestEquality = testEquality;
						}
					}
				}

				return mapping[bestEntry];
			}
		}

		/// <summary>
		/// Returns the short text shown after the quantity in GetCompleteString, or null for a unit
		/// not listed here; the caller then shows the enum name. Area and volume units use a plain
		/// "2" or "3" instead of superscripts, the same spellings that GetUnit produces.
		/// </summary>
		public String GetEinheitAbkürzung()
		{
			if (Unit == Unit.Milliliter)
			{
				return "ml";
			}
			else if (Unit == Unit.ZentiLiter)
			{
				return "cl";
			}
			else if (Unit == Unit.DeziLiter)
			{
				return "dl";
			}
			else if (Unit == Unit.Liter)
			{
				return "l";
			}
			else if (Unit == Unit.MilliGramm)
			{
				return "mg";
			}
			else if (Unit == Unit.Gramm)
			{
				return "g";
			}
			else if (Unit == Unit.KiloGramm)
			{
				return "kg";
			}
			else if (Unit == Unit.MilliMeter)
			{
				return "mm";
			}
			else if (Unit == Unit.ZentiMeter)
			{
				return "cm";
			}
			else if (Unit == Unit.Dezimeter)
			{
				return "dm";
			}
			else if (Unit == Unit.Meter)
			{
				return "m";
			}
			else if (Unit == Unit.KiloMeter)
			{
				return "km";
			}
			else if (Unit == Unit.QuadratMilliMeter)
			{
				return "mm2";
			}
			else if (Unit == Unit.QuadratZentiMeter)
			{
				return "cm2";
			}
			else if (Unit == Unit.QuadratDeziMeter)
			{
				return "dm2";
			}
			else if (Unit == Unit.QuadratMeter)
			{
				return "m2";
			}
			else if (Unit == Unit.KubikMilliMeter)
			{
				return "mm3";
			}
			else if (Unit == Unit.KubikZentiMeter)
			{
				return "cm3";
			}
			else if (Unit == Unit.KubikDeziMeter)
			{
				return "dm3";
			}
			else if (Unit == Unit.KubikMeter)
			{
				return "m3";
			}
			else if (Unit == Unit.Stück)
			{
				// "stk." is also a key in the name table, so this text maps back to Stück when
				// parsed.
				return "Stk.";
			}

			// American

			else if (Unit == Unit.Yard)
			{
				return "yrd";
			}
			else if (Unit == Unit.Oz)
			{
				return "oz";
			}
			else if (Unit == Unit.Lbs)
			{
				return "lbs";
			}
			else if (Unit == Unit.Floz)
			{
				return "floz";
			}
			else if (Unit == Unit.Gal)
			{
				return "gal";
			}
			else if (Unit == Unit.Zoll)
			{
				return "in";
			}
			else if (Unit == Unit.Pfund)
			{
				return "lb";
			}
			else if (Unit == Unit.Tonne)
			{
				return "t";
			}

			return null;
		}

		/// <summary>
		/// Fills the name table with the spellings that MapUnit's exact lookup can hit; every key
		/// is also a candidate in its fuzzy step. The indexer overwrites an existing key instead of
		/// throwing, so a key listed twice keeps its last value; the repeated keys here, such as
		/// "cubikmillimetre", map to the same unit both times.
		/// </summary>
		private static void InitMapping()
		{
			//Milliliter

			mapping["milliliter"] = Unit.Milliliter;
			mapping["mililiter"] = Unit.Milliliter;
			mapping["ml"] = Unit.Milliliter;
			mapping["mli"] = Unit.Milliliter;

			//Zentiliter

			mapping["zentiliter"] = Unit.ZentiLiter;
			mapping["zentilitre"] = Unit.ZentiLiter;
			mapping["centiliter"] = Unit.ZentiLiter;
			mapping["centilitre"] = Unit.ZentiLiter;
			mapping["cl"] = Unit.ZentiLiter;
			// "zl" stands for ZentiLiter, while "zl." further down stands for Zoll; only the dot
			// separates them.
			mapping["zl"] = Unit.ZentiLiter;
			mapping["deziliter"] = Unit.DeziLiter;
			mapping["dezilitre"] = Unit.DeziLiter;
			mapping["deciliter"] = Unit.DeziLiter;
			mapping["decilitre"] = Unit.DeziLiter;
			mapping["dl"] = Unit.DeziLiter;

			//Liter

			mapping["liter"] = Unit.Liter;
			mapping["litre"] = Unit.Liter;
			mapping["l"] = Unit.Liter;
			mapping["li"] = Unit.Liter;

			//MilliGramm

			mapping["milligramm"] = Unit.MilliGramm;
			mapping["miligramm"] = Unit.MilliGramm;
			mapping["milligram"] = Unit.MilliGramm;
			mapping["miligram"] = Unit.MilliGramm;
			mapping["mg"] = Unit.MilliGramm;
			mapping["mgr"] = Unit.MilliGramm;
			mapping["mgrm"] = Unit.MilliGramm;
			mapping["mgra"] = Unit.MilliGramm;

			//Gramm

			mapping["gramm"] = Unit.Gramm;
			mapping["gram"] = Unit.Gramm;
			mapping["g"] = Unit.Gramm;
			mapping["gr"] = Unit.Gramm;
			mapping["grm"] = Unit.Gramm;
			mapping["gra"] = Unit.Gramm;

			//KiloGramm

			mapping["kilogramm"] = Unit.KiloGramm;
			mapping["kilogram"] = Unit.KiloGramm;
			mapping["kg"] = Unit.KiloGramm;
			mapping["kgramm"] = Unit.KiloGramm;
			mapping["kgram"] = Unit.KiloGramm;

			//MilliMeter

			mapping["millimeter"] = Unit.MilliMeter;
			mapping["milimeter"] = Unit.MilliMeter;
			mapping["millimetre"] = Unit.MilliMeter;
			mapping["milimetre"] = Unit.MilliMeter;
			mapping["mm"] = Unit.MilliMeter;
			
			//ZentiMeter

			mapping["zentimeter"] = Unit.ZentiMeter;
			mapping["zentimetre"] = Unit.ZentiMeter;
			mapping["centimeter"] = Unit.ZentiMeter;
			mapping["centimetre"] = Unit.ZentiMeter;
			mapping["cm"] = Unit.ZentiMeter;

			//Dezimeter

			mapping["dezimeter"] = Unit.Dezimeter;
			mapping["dezimetre"] = Unit.Dezimeter;
			mapping["decimeter"] = Unit.Dezimeter;
			mapping["decimetre"] = Unit.Dezimeter;
			mapping["dm"] = Unit.Dezimeter;

			//Meter

			mapping["meter"] = Unit.Meter;
			mapping["metre"] = Unit.Meter;
			mapping["m"] = Unit.Meter;

			//QuadratMilliMeter

			mapping["quadratmillimeter"] = Unit.QuadratMilliMeter;
			mapping["quadratmilimeter"] = Unit.QuadratMilliMeter;
			mapping["milimeterimquadrat"] = Unit.QuadratMilliMeter;
			mapping["milimeterquadrat"] = Unit.QuadratMilliMeter;
			mapping["qmm"] = Unit.QuadratMilliMeter;
			// The normalised names that GetUnit returns for exponent spellings, "mm2" to "m2" here
			// and "mm3" to "m3" below, are all keys, so those inputs resolve by exact lookup.
			mapping["mm2"] = Unit.QuadratMilliMeter;
			mapping["mmzwei"] = Unit.QuadratMilliMeter;
			mapping["mm^2"] = Unit.QuadratMilliMeter;
			mapping["mm²"] = Unit.QuadratMilliMeter;

			//QuadratZentiMeter

			mapping["quadratzentimeter"] = Unit.QuadratZentiMeter;
			mapping["quadratcentimeter"] = Unit.QuadratZentiMeter;
			mapping["zentimeterimquadrat"] = Unit.QuadratZentiMeter;
			mapping["centimeterquadrat"] = Unit.QuadratZentiMeter;
			mapping["qcm"] = Unit.QuadratZentiMeter;
			mapping["cm2"] = Unit.QuadratZentiMeter;
			mapping["cmzwei"] = Unit.QuadratZentiMeter;
			mapping["cm^2"] = Unit.QuadratZentiMeter;
			mapping["cm²"] = Unit.QuadratZentiMeter;

			//QuadratDeziMeter

			mapping["quadratdezimeter"] = Unit.QuadratDeziMeter;
			mapping["quadratdecimeter"] = Unit.QuadratDeziMeter;
			mapping["dezimeterimquadrat"] = Unit.QuadratDeziMeter;
			mapping["decimeterquadrat"] = Unit.QuadratDeziMeter;
			mapping["qdm"] = Unit.QuadratDeziMeter;
			mapping["dm2"] = Unit.QuadratDeziMeter;
			mapping["dmzwei"] = Unit.QuadratDeziMeter;
			mapping["dm^2"] = Unit.QuadratDeziMeter;
			mapping["dm²"] = Unit.QuadratDeziMeter;

			//QuadratMeter

			mapping["quadratmeter"] = Unit.QuadratMeter;
			mapping["meterimquadrat"] = Unit.QuadratMeter;
			mapping["meterquadrat"] = Unit.QuadratMeter;
			mapping["geviertmeter"] = Unit.QuadratMeter;
			mapping["geviermeter"] = Unit.QuadratMeter;
			mapping["squaremeter"] = Unit.QuadratMeter;
			mapping["squaremetre"] = Unit.QuadratMeter;
			mapping["qm"] = Unit.QuadratMeter;
			mapping["m2"] = Unit.QuadratMeter;
			mapping["mzwei"] = Unit.QuadratMeter;
			mapping["m^2"] = Unit.QuadratMeter;
			mapping["m²"] = Unit.QuadratMeter;

			//KubikMilliMeter

			mapping["kubikmillimeter"] = Unit.KubikMilliMeter;
			mapping["kubikmilimeter"] = Unit.KubikMilliMeter;
			mapping["kubikmillimetre"] = Unit.KubikMilliMeter;
			mapping["kubikmilimetre"] = Unit.KubikMilliMeter;
			mapping["cubikmillimeter"] = Unit.KubikMilliMeter;
			mapping["cubikmilimeter"] = Unit.KubikMilliMeter;
			mapping["cubikmillimetre"] = Unit.KubikMilliMeter;
			mapping["cubikmilimetre"] = Unit.KubikMilliMeter;
			mapping["kubicmillimeter"] = Unit.KubikMilliMeter;
			mapping["kubicmilimeter"] = Unit.KubikMilliMeter;
			mapping["kubicmilimetre"] = Unit.KubikMilliMeter;
			mapping["kubicmillimetre"] = Unit.KubikMilliMeter;
			mapping["cubicmillimeter"] = Unit.KubikMilliMeter;
			mapping["cubicmilimeter"] = Unit.KubikMilliMeter;
			mapping["cubikmillimetre"] = Unit.KubikMilliMeter;
			mapping["cubikmilimetre"] = Unit.KubikMilliMeter;
			mapping["cbmm"] = Unit.KubikMilliMeter;
			mapping["kbnm"] = Unit.KubikMilliMeter;
			mapping["mnhochdrei"] = Unit.KubikMilliMeter;
			mapping["mndrei"] = Unit.KubikMilliMeter;
			mapping["mm3"] = Unit.KubikMilliMeter;
			mapping["mm^3"] = Unit.KubikMilliMeter;
			mapping["mm³"] = Unit.KubikMilliMeter;

			//KubikZentiMeter
			
			mapping["kubikzentimeter"] = Unit.KubikZentiMeter;
			mapping["kubikcentimeter"] = Unit.KubikZentiMeter;
			mapping["kubikzentimetre"] = Unit.KubikZentiMeter;
			mapping["kubikcentimetre"] = Unit.KubikZentiMeter;
			mapping["cubikzentimeter"] = Unit.KubikZentiMeter;
			mapping["cubikcentimeter"] = Unit.KubikZentiMeter;
			mapping["cubikzentimetre"] = Unit.KubikZentiMeter;
			mapping["cubikcentimetre"] = Unit.KubikZentiMeter;
			mapping["kubiczentimeter"] = Unit.KubikZentiMeter;
			mapping["kubiccentimeter"] = Unit.KubikZentiMeter;
			mapping["kubiccentimetre"] = Unit.KubikZentiMeter;
			mapping["kubiczentimetre"] = Unit.KubikZentiMeter;
			mapping["cubiczentimeter"] = Unit.KubikZentiMeter;
			mapping["cubiccentimeter"] = Unit.KubikZentiMeter;
			mapping["cubikzentimetre"] = Unit.KubikZentiMeter;
			mapping["cubikcentimetre"] = Unit.KubikZentiMeter;
			mapping["cbcm"] = Unit.KubikZentiMeter;
			mapping["kbcm"] = Unit.KubikZentiMeter;
			mapping["cmhochdrei"] = Unit.KubikZentiMeter;
			mapping["cmdrei"] = Unit.KubikZentiMeter;
			mapping["cm3"] = Unit.KubikZentiMeter;
			mapping["cm^3"] = Unit.KubikZentiMeter;
			mapping["cm³"] = Unit.KubikZentiMeter;

			//KubikDeziMeter
			
			mapping["kubikdezimeter"] = Unit.KubikDeziMeter;
			mapping["kubikdecimeter"] = Unit.KubikDeziMeter;
			mapping["kubikdezimetre"] = Unit.KubikDeziMeter;
			mapping["kubikdecimetre"] = Unit.KubikDeziMeter;
			mapping["cubikdezimeter"] = Unit.KubikDeziMeter;
			mapping["cubikdecimeter"] = Unit.KubikDeziMeter;
			mapping["cubikdezimetre"] = Unit.KubikDeziMeter;
			mapping["cubikdecimetre"] = Unit.KubikDeziMeter;
			mapping["kubicdezimeter"] = Unit.KubikDeziMeter;
			mapping["kubicdecimeter"] = Unit.KubikDeziMeter;
			mapping["kubicdecimetre"] = Unit.KubikDeziMeter;
			mapping["kubicdezimetre"] = Unit.KubikDeziMeter;
			mapping["cubicdezimeter"] = Unit.KubikDeziMeter;
			mapping["cubicdecimeter"] = Unit.KubikDeziMeter;
			mapping["cubikdezimetre"] = Unit.KubikDeziMeter;
			mapping["cubikdecimetre"] = Unit.KubikDeziMeter;
			mapping["cbdm"] = Unit.KubikDeziMeter;
			mapping["kbdm"] = Unit.KubikDeziMeter;
			mapping["dmhochdrei"] = Unit.KubikDeziMeter;
			mapping["dmdrei"] = Unit.KubikDeziMeter;
			mapping["dm3"] = Unit.KubikDeziMeter;
			mapping["dm^3"] = Unit.KubikDeziMeter;
			mapping["dm³"] = Unit.KubikDeziMeter;

			//KubikMeter

			mapping["kubikmeter"] = Unit.KubikMeter;
			mapping["kubikmetre"] = Unit.KubikMeter;
			mapping["cubikmeter"] = Unit.KubikMeter;
			mapping["cubikmetre"] = Unit.KubikMeter;
			mapping["kubicmeter"] = Unit.KubikMeter;
			mapping["kubicmetre"] = Unit.KubikMeter;
			mapping["cubicmeter"] = Unit.KubikMeter;
			mapping["cubikmetre"] = Unit.KubikMeter;
			mapping["cbm"] = Unit.KubikMeter;
			mapping["kbm"] = Unit.KubikMeter;
			mapping["mhochdrei"] = Unit.KubikMeter;
			mapping["mdrei"] = Unit.KubikMeter;
			mapping["m3"] = Unit.KubikMeter;
			mapping["m^3"] = Unit.KubikMeter;
			mapping["m³"] = Unit.KubikMeter;

			//Stueck
			
			mapping["stuck"] = Unit.Stück;
			mapping["stück"] = Unit.Stück;
			mapping["stueck"] = Unit.Stück;
			mapping["st&uuml;ck"] = Unit.Stück;
			mapping["stucke"] = Unit.Stück;
			mapping["stücke"] = Unit.Stück;
			mapping["stuecke"] = Unit.Stück;
			mapping["st&uuml;cke"] = Unit.Stück;
			// MapUnit's exact lookup is case-sensitive and Create lowercases its text, so the
			// capitalised keys "Stck" and "Stck." take part only in the fuzzy step; the lowercase
			// forms are listed separately.
			mapping["Stck"] = Unit.Stück;
			mapping["stck"] = Unit.Stück;
			mapping["Stck."] = Unit.Stück;
			mapping["stck."] = Unit.Stück;
			mapping["st."] = Unit.Stück;
			mapping["stk."] = Unit.Stück;
			mapping["stk"] = Unit.Stück;
			mapping["st"] = Unit.Stück;

			//Yard

			mapping["yard"] = Unit.Yard;
			mapping["yd"] = Unit.Yard;
			mapping["yd."] = Unit.Yard;
			mapping["y"] = Unit.Yard;
			mapping["y."] = Unit.Yard;
			mapping["yrd"] = Unit.Yard;
			mapping["yrd."] = Unit.Yard;

			//Oz

			mapping["oz"] = Unit.Oz;
			mapping["oz."] = Unit.Oz;

			//Floz

			mapping["floz"] = Unit.Floz;
			mapping["floz."] = Unit.Floz;
			mapping["flo"] = Unit.Floz;
			mapping["flo."] = Unit.Floz;
			mapping["flz"] = Unit.Floz;
			mapping["flz."] = Unit.Floz;
			mapping["fl"] = Unit.Floz;
			mapping["fl."] = Unit.Floz;

			//Gal

			mapping["gal"] = Unit.Gal;
			mapping["gal."] = Unit.Gal;
			// "gl" resolves to Gal; IsValid rejects "glas" and its plurals by Contains, which "gl"
			// alone does not match.
			mapping["gl"] = Unit.Gal;
			mapping["gl."] = Unit.Gal;
			mapping["ga"] = Unit.Gal;
			mapping["ga."] = Unit.Gal;

			//Zoll

			mapping["in"] = Unit.Zoll;
			mapping["in."] = Unit.Zoll;
			mapping["inch"] = Unit.Zoll;
			mapping["inch."] = Unit.Zoll;
			mapping["zoll"] = Unit.Zoll;
			mapping["zl."] = Unit.Zoll;
			// Inch marks: GetUnit treats '"' and '\'' as name characters, so a text such as 12"
			// yields the name " and Unit.Zoll, and 12'' yields '' and the same unit.
			mapping["\""] = Unit.Zoll;
			mapping["''"] = Unit.Zoll;

			//Pfund

			mapping["lb"] = Unit.Pfund;
			mapping["lb."] = Unit.Pfund;
			mapping["pound"] = Unit.Pfund;
			mapping["pound."] = Unit.Pfund;
			mapping["pfund"] = Unit.Pfund;
			mapping["pfund."] = Unit.Pfund;
			mapping["lbs"] = Unit.Pfund;
			mapping["lbs."] = Unit.Pfund;

			//Tonne

			mapping["t"] = Unit.Tonne;
			mapping["t."] = Unit.Tonne;
			mapping["to"] = Unit.Tonne;
			mapping["to."] = Unit.Tonne;
			mapping["tonne"] = Unit.Tonne;
			mapping["ton."] = Unit.Tonne;
		}
	}
}
