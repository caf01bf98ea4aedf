/*
 * Represents one value of an article property: its text, surcharge, article number, stock, EAN,
 * images and language. Every constructor creates the ArtikelBilder list, so it starts empty rather
 * than null. Two CompareTo overloads break base-comparison ties by the value text.
 */
using System;
using System.Collections.Generic;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class Eigenschaftswert : WawiObject
	{
		public bool Aktiv { get; set; }
		public string Wert { get; set; }
		public decimal Aufpreis { get; set; }
		public string ArtNr { get; set; }
		public decimal Lagerbestand { get; set; }
		public string Ean { get; set; }
		public List<ArtikelBild> ArtikelBilder { get; set; }
		public Sprache Sprache { get; set; }

		public Eigenschaftswert()
		{
			ArtikelBilder = new List<ArtikelBild>();
		}

		/// <summary>
		/// The constructors differ only in whether WawiId and/or Wert are preset.
		/// </summary>
		public Eigenschaftswert(long wawiId)
		{
			ArtikelBilder = new List<ArtikelBild>();
			WawiId = wawiId;
		}

		public Eigenschaftswert(string name)
		{
			ArtikelBilder = new List<ArtikelBild>();
			Wert = name;
		}

		public Eigenschaftswert(long wawiId, string name)
		{
			ArtikelBilder = new List<ArtikelBild>();
			WawiId = wawiId;
			Wert = name;
		}

		/// <summary>
		/// On a tie in the base comparison, an Eigenschaftswert argument is compared by value text.
		/// </summary>
		public override int CompareTo(object obj)
		{
			int result = base.CompareTo(obj);
			if (result == 0 && obj is Eigenschaftswert)
			{
				result = string.Compare(Wert, ((Eigenschaftswert)obj).Wert);
			}

			return result;
		}

		/// <summary>
		/// The typed overload has no type check: it compares by base first, then by Wert.
		/// </summary>
		public int CompareTo(Eigenschaftswert other)
		{
			int result = base.CompareTo(other);
			if (result == 0)
			{
				result = string.Compare(Wert, other.Wert);
			}

			return result;
		}

		public override string ToString()
		{
			// Falls back to the id in brackets when Wert is null. For example, Wert=null with
			// WawiId 42 gives "[42]".
			return Wert ?? "[" + WawiId + "]";
		}
	}
}
