/*
 * Models a category path as a singly linked chain, where each node may have one Subcategory. The
 * methods walk that chain recursively to copy it, extend it, find its last ID or print it.
 */
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	public class Category
	{
		public string Name { get; set; }
		public string ID { get; set; }
		public Category Subcategory { get; set; }

		public Category()
		{ }

		/// <summary>
		/// Copies the whole chain node by node, so changing the copy's subcategories leaves the
		/// source untouched.
		/// </summary>
		public Category(Category category)
		{
			Name = category.Name;
			ID = category.ID;
			if (category.Subcategory != null)
			{
				Subcategory = new Category(category.Subcategory);
			}
		}

		/// <summary>
		/// Replaces this node's ID with the ID of the deepest node in the chain.
		/// </summary>
		public void getID()
		{
			ID = getID(this);
		}

		/// <summary>
		/// Recurses until a node has no Subcategory and returns that leaf's ID. For a chain A→B→C
		/// it returns C's ID.
		/// </summary>
		public string getID(Category category)
		{
			if (category.Subcategory == null)
			{
				return category.ID;
			}

			return getID(category.Subcategory);
		}

		/// <summary>
		/// Always attaches the new node at the end of the chain, never beside an existing
		/// subcategory.
		/// </summary>
		public void AddSubCategory(Category subCategory)
		{
			if (Subcategory == null)
			{
				Subcategory=subCategory;
			}
			else
			{
				Subcategory.AddSubCategory(subCategory);
			}
		}

		/// <summary>
		/// Recursion through Subcategory.ToString yields "A - B - C" for a three-level chain.
		/// </summary>
		public override string ToString()
		{
			return Name + (Subcategory != null ? " - " + Subcategory : string.Empty);
		}

		/// <summary>
		/// Returns the literal text "null" instead of throwing when the category is missing.
		/// </summary>
		public static string ToString(Category category)
		{
			if (category == null) return "null";
			return category.ToString();
		}
	}
}
