using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Child article of a variant article: the parent plus the property values (Eigenschaften)
	/// that make this combination. The constructors only link the parent; callers copy the values
	/// they need.
	/// </summary>
	[Serializable]
	public class VakoArtikel : Artikel
	{
		/// <summary>Shop id prefix of a child that is an article of its own in the Wawi.</summary>
		public readonly static string VakoPrefix = "Vako-";
		/// <summary>Shop id prefix of a child known only by its property values.</summary>
		public readonly static string VariantPrefix = "Variant-";

		public VakoArtikel()
			: this(null, new List<WertEigenschaft>(), true)
		{
		}

		public VakoArtikel(Artikel parent)
			: this(parent, new List<WertEigenschaft>(), true)
		{
		}

		public VakoArtikel(Artikel parent, bool inheritAttributeFromParent)
			: this(parent, new List<WertEigenschaft>(), inheritAttributeFromParent)
		{
		}

		public VakoArtikel(Artikel parent, List<WertEigenschaft> eigenschaften)
			: this(parent, eigenschaften, true)
		{
		}

		public VakoArtikel(Artikel parent, List<WertEigenschaft> eigenschaften, bool inheritAttributeFromParent)
		{
			Parent = parent;
			Eigenschaften = eigenschaften ?? new List<WertEigenschaft>();
			EigenschaftenMultiLanguage = new Dictionary<Sprache, List<WertEigenschaft>>();
			InheritAttributeFromParent = inheritAttributeFromParent;
		}

		public List<WertEigenschaft> Eigenschaften { get; set; }
		public Dictionary<Sprache, List<WertEigenschaft>> EigenschaftenMultiLanguage { get; set; }
		/// <summary>With false, LookUp reads only the child's own function attributes.</summary>
		public bool InheritAttributeFromParent { get; set; }
		/// <summary>Set by connectors that send only the child's pictures, not the parent's.</summary>
		public bool UseOnlyChildPictures { get; set; }

		/// <summary>
		/// Hash of the property values; equal for two children of the same combination.
		/// </summary>
		public string VakoHash
		{
			get { return HashUtils.CalculateUnicornHash(WertEigenschaft.ToString(new List<WertEigenschaft>(Eigenschaften), Info.Both)); }
		}

		public override string ShopId
		{
			get { return shopId ?? RawPrefix + GenerateShopId(); }
			set { shopId = value; }
		}

		/// <summary>
		/// A shop id from the ids: "Vako-" and the child's WawiId, or for a child without one
		/// "Variant-" and the ids of its values; with withParent the parent's WawiId comes first,
		/// e.g. "Vako-12-345" or "Variant-12-7-9".
		/// </summary>
		public string GenerateShopId(bool withParent = true)
		{
			string id = WawiId > 0
				? VakoPrefix + (withParent && Parent != null ? Parent.WawiId + "-" : string.Empty) + WawiId
				: VariantPrefix + (withParent && Parent != null ? Parent.WawiId + "-" : string.Empty)
				  + string.Join("-", (Eigenschaften ?? new List<WertEigenschaft>()).Select(eigenschaft => eigenschaft.Wert != null ? eigenschaft.Wert.WawiId : eigenschaft.WawiId));
			return id;
		}

		/// <summary>
		/// The property values of this child, e.g. "Rot / XL".
		/// </summary>
		public string GetEigenschaftWertDescription()
		{
			return string.Join(" / ", Eigenschaften.Where(eigenschaft => eigenschaft.Wert != null && eigenschaft.Wert.Wert.HasContent()).Select(eigenschaft => eigenschaft.Wert.Wert));
		}

		public override string LookUp(string key)
		{
			if (InheritAttributeFromParent)
			{
				return base.LookUp(key);
			}
			string value;
			if (FunktionsAttribute != null && (FunktionsAttribute.TryGetValue(key, out value) || FunktionsAttribute.TryGetValue(key.ToLower(), out value)))
			{
				return value;
			}
			return null;
		}
	}
}
