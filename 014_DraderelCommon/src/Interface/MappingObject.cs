/*
 * Pairs a record from the Wawi side with its shop counterpart, carrying the shop, a sync status, a
 * message, an action and a position. Init runs the base Init, then copies the shop-side fields
 * from another instance or, given null, resets them. The static Assert overloads let derived
 * validators collect ItemError entries into a caller-owned list instead of throwing, so one pass
 * can report every problem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MySql.Data.MySqlClient;
using Draderel.Common.Exceptions;
using Draderel.Common.Logging;
using Draderel.Utils;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Draderel.Common.Interface {
	[Serializable]
	public class MappingObject : WawiObject, Initializable<MappingObject> {
		protected string shopId;
		/// <summary>
		/// Without an explicit id, the getter builds one from the runtime type name and WawiId,
		/// e.g. a Foo with WawiId 42 yields "Foo-42".
		/// </summary>
		public virtual string ShopId { get { return this.shopId ?? GetType().Name + "-" + WawiId; } set { this.shopId = value; } }
		/// <summary>
		/// Checks only the backing field, so it stays false while ShopId returns the built
		/// fallback.
		/// </summary>
		public bool HasShopId { get { return shopId != null; } }
		public ShopBase Shop { get; set; }
		public StatusValue Status { get; set; }
		public string Message { get; set; }
		public ActionValue Action { get; set; }
		/// <summary>
		/// Excluded from binary serialization, and the property is hidden from Json.NET, so a
		/// deserialized copy has no Parent.
		/// </summary>
		[NonSerialized] private Artikel parent;
		[Newtonsoft.Json.JsonIgnore]
		public Artikel Parent { get { return this.parent; } set { this.parent = value; } }
		/// <summary>The position of the Object inside the Wawi</summary>
		public long Position { get; set; }

		/// <summary>
		/// Action, Parent and Position are left untouched in both branches.
		/// </summary>
		public void Init(MappingObject mappingObject) {
			base.Init(mappingObject);

			if (mappingObject != null) {
				// Reads through the getter, so a source without an explicit id hands over its
				// "Type-WawiId" string, which makes HasShopId true here.
				ShopId = mappingObject.ShopId;
				Shop = mappingObject.Shop;
				Status = mappingObject.Status;
				Message = mappingObject.Message;
			} else {
				Shop = new ShopBase();
				Status = StatusValue.Invalid;
				Message = String.Empty;
			}
		}

		public override string ToString() {
			return GetType().Name + "(" + WawiId + ", " + ShopId + ")";
		}

		#region assert
		protected static void Assert(List<ItemError> errors, ItemError error, bool val) {
			if (!val)
				errors.Add(error);
		}
		/// <summary>
		/// Zero and negatives fail: 0 adds the error, 1 does not. The double and decimal overloads
		/// behave the same way.
		/// </summary>
		protected static void Assert(List<ItemError> errors, ItemError error, long val) {
			if (val <= 0)
				errors.Add(error);
		}
		protected static void Assert(List<ItemError> errors, ItemError error, double val) {
			if (val <= 0)
				errors.Add(error);
		}
		/// <summary>
		/// Fails only when both values are non-positive.
		/// </summary>
		protected static void Assert(List<ItemError> errors, ItemError error, double val1, double val2) {
			if (val1 <= 0 && val2 <= 0)
				errors.Add(error);
		}
		protected static void Assert(List<ItemError> errors, ItemError error, decimal val) {
			if (val <= decimal.Zero)
				errors.Add(error);
		}
		protected static void Assert(List<ItemError> errors, ItemError error, string text) {
			if (!text.HasContent())
				errors.Add(error);
		}
		protected static void Assert(List<ItemError> errors, ItemError error, object obj) {
			if (obj == null)
				errors.Add(error);
		}
		protected static void Assert<T>(List<ItemError> errors, ItemError error, List<T> list) {
			if (list.Count == 0)
				errors.Add(error);
		}
		/// <summary>
		/// An empty list gives one error and nothing more. Otherwise each active category with
		/// non-null SubCategories is checked. With max 3 and four active children it gets an error,
		/// worded as a root-category error when OberKategorie is null.
		/// </summary>
		protected static void Assert(List<ItemError> errors, List<Kategorie> list, int max) {
			if (list.Count == 0) {
				errors.Add(ItemError.Artikel.Allgemeines.AtLeastOneShopCategoryIsNeeded);
			} else {
				foreach (Kategorie kategorie in list) {
					if (kategorie.Aktiv && kategorie.SubCategories != null) {
						if (kategorie.SubCategories.Count(kat => kat.Aktiv) > max) {
							if (kategorie.OberKategorie == null) {
								errors.Add(new ItemError(
									ItemError.Artikel.Allgemeines.ArticleHasToManyKats.Code,
									kategorie + " is a root category and shop has more than " + max + " root categories (this is not allowed by marketplace)", false));
							} else {
								errors.Add(new ItemError(
									ItemError.Artikel.Allgemeines.ArticleHasToManyKats.Code,
									kategorie + " has more than " + max + " chilcategories", false));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Records a plain "&lt;field&gt; has count 0" string instead of an ItemError.
		/// </summary>
		protected static void Assert<K, V>(List<string> errors, string field, Dictionary<K, V> dict) {
			if (dict.Count == 0)
				errors.Add(field + " has count 0");
		}
		#endregion
	}
}
