using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Shop category of the Wawi. Name, description, meta texts, active flag and portal values are
	/// layered values (Wawi, attribute, filter, user); OberKategorie links the parent, so the
	/// chain up to the root can be walked.
	/// </summary>
	[Serializable]
	public class Kategorie : MappingObject
	{
		private readonly MultiStructValue<bool> _aktiv;

		public Kategorie() : this(new Dictionary<string, string>())
		{
		}

		/// <param name="attributes">The category's function attributes, read by LookUp.</param>
		public Kategorie(Dictionary<string, string> attributes)
		{
			Init(null);
			FunktionsAttribute = attributes ?? new Dictionary<string, string>();
			_aktiv = new MultiStructValue<bool>(true, () => LookUp("aktiv").DecodeBool());
			MultiName = new MultiValue<string>();
			MultiBeschreibung = new MultiValue<string>();
			MultiMetaTitle = new MultiValue<string>();
			MultiMetaKeywords = new MultiValue<string>();
			MultiMetaDesc = new MultiValue<string>();
			MultiPortalId = new MultiValue<string>(() => LookUp("portal"));
			MultiPortalName = new MultiValue<string>();
			SubCategories = new List<Kategorie>();
		}

		public Dictionary<string, string> FunktionsAttribute { get; private set; }
		public Kategorie OberKategorie { get; set; }
		public List<Kategorie> SubCategories { get; set; }
		public long SubCategoryCount { get; set; }
		public int KategoriePosition { get; set; }
		public string InaktivGrund { get; set; }

		public MultiStructValue<bool> MultiAktiv => _aktiv;
		public bool Aktiv => MultiAktiv.Value;
		public MultiValue<string> MultiName { get; private set; }
		public string Name => MultiName.Value;
		public MultiValue<string> MultiBeschreibung { get; private set; }
		public string Beschreibung => MultiBeschreibung.Value;
		public MultiValue<string> MultiMetaTitle { get; private set; }
		public string MetaTitle => MultiMetaTitle.Value;
		public MultiValue<string> MultiMetaKeywords { get; private set; }
		public string MetaKeywords => MultiMetaKeywords.Value;
		public MultiValue<string> MultiMetaDesc { get; private set; }
		public string MetaDesc => MultiMetaDesc.Value;
		public MultiValue<string> MultiPortalId { get; private set; }
		public MultiValue<string> MultiPortalName { get; private set; }

		/// <summary>
		/// The values the hash is built from, joined by '|'.
		/// </summary>
		public string HashString
		{
			get
			{
				return string.Join("|", Name, Beschreibung, MetaTitle, MetaKeywords, MetaDesc, Aktiv, KategoriePosition,
					OberKategorie != null ? OberKategorie.WawiId.ToString() : string.Empty, MultiPortalId.Value, MultiPortalName.Value);
			}
		}

		/// <summary>
		/// Changes whenever a value the marketplace sees changes; stored in UKategorie to detect updates.
		/// </summary>
		public string Hash => HashUtils.CalculateUnicornHash(HashString);

		/// <summary>
		/// The category's own function attribute, null when it has none.
		/// </summary>
		public string LookUp(string key)
		{
			string value;
			if (FunktionsAttribute.TryGetValue(key, out value) || FunktionsAttribute.TryGetValue(key.ToLower(), out value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// The portal id of this category or, if it has none, of the nearest parent having one;
		/// with onlyActive inactive categories are passed over.
		/// </summary>
		public string FindPortalId(bool onlyActive = false)
		{
			for (Kategorie kategorie = this; kategorie != null; kategorie = kategorie.OberKategorie)
			{
				if (onlyActive && !kategorie.Aktiv)
				{
					continue;
				}
				string id = kategorie.MultiPortalId.Value;
				if (id.HasContent())
				{
					return id;
				}
			}
			return null;
		}

		/// <summary>
		/// The portal name found the same way as FindPortalId.
		/// </summary>
		public string FindPortalName(bool onlyActive = false)
		{
			for (Kategorie kategorie = this; kategorie != null; kategorie = kategorie.OberKategorie)
			{
				if (onlyActive && !kategorie.Aktiv)
				{
					continue;
				}
				string name = kategorie.MultiPortalName.Value;
				if (name.HasContent())
				{
					return name;
				}
			}
			return null;
		}

		/// <summary>
		/// True when root is a parent of this category, or this category itself if includeSelf.
		/// </summary>
		public bool CheckRoot(Kategorie root, bool includeSelf)
		{
			if (root == null)
			{
				return false;
			}
			for (Kategorie kategorie = includeSelf ? this : OberKategorie; kategorie != null; kategorie = kategorie.OberKategorie)
			{
				if (kategorie.Equals(root))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The path from the root down to this category, e.g. "Kleidung > Hosen > Jeans".
		/// </summary>
		public string Struktur()
		{
			return OberKategorie != null ? OberKategorie.Struktur() + " > " + Name : Name;
		}

		public List<ItemError> Assert(List<KategorieFields> fields)
		{
			var errors = new List<ItemError>();
			foreach (var field in fields)
			{
				switch (field)
				{
					case KategorieFields.Name:
						Assert(errors, new ItemError("Category has no name", false), Name);
						break;
					case KategorieFields.Beschreibung:
						Assert(errors, new ItemError("Category has no description", false), Beschreibung);
						break;
				}
			}
			return errors;
		}

		public override string ToString()
		{
			return "Kategorie " + Name + "(" + WawiId + ", " + ShopId + ")";
		}

		private int Depth
		{
			get
			{
				int depth = 0;
				for (Kategorie kategorie = OberKategorie; kategorie != null; kategorie = kategorie.OberKategorie)
				{
					depth++;
				}
				return depth;
			}
		}

		/// <summary>
		/// A new list with the deepest categories first.
		/// </summary>
		public static List<Kategorie> OrderByDepthDesc(List<Kategorie> kategorien)
		{
			return kategorien.OrderByDescending(kategorie => kategorie.Depth).ToList();
		}

		/// <summary>
		/// Cuts the root off the article's categories: the root leaves the list and its children
		/// lose their parent, so they become top-level categories in the shop.
		/// </summary>
		public static void RemoveRoot(Artikel artikel, Kategorie root)
		{
			if (artikel.Kategorien == null || root == null)
			{
				return;
			}
			artikel.Kategorien.RemoveAll(kategorie => kategorie.Equals(root));
			foreach (Kategorie kategorie in artikel.Kategorien)
			{
				for (Kategorie current = kategorie; current != null; current = current.OberKategorie)
				{
					if (current.OberKategorie != null && current.OberKategorie.Equals(root))
					{
						current.OberKategorie = null;
					}
				}
			}
		}
	}
}
