/*
 * Holds one marketplace's category path as a chain of Category objects linked through
 * subcategories. Its ID falls back to the ID of the deepest category.
 */
using System;
using System.Xml.Serialization;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class PortalCategory {

		/// <summary>
		/// Set only by constructors; the parameterless one leaves it null.
		/// </summary>
		public string Marketplace { get; private set; }

		/// <summary>
		/// Used as Category Descriptor 
		/// </summary>
		public string ID { get; set; }

		public Category Category { get; set; }

		public PortalCategory() { }
		public PortalCategory(string marketplace) {
			Marketplace = marketplace;
		}
		
		// Copy C'tor
		public PortalCategory (PortalCategory portalCategory) {
			Marketplace = portalCategory.Marketplace;
            ID = portalCategory.ID;
			if ( portalCategory.Category != null ) {
				Category = new Category(portalCategory.Category);
			}
		}

		/// <summary>
		/// The first call sets the root; later calls pass the category to the root's own
		/// AddSubCategory.
		/// </summary>
		public void AddSubCategory(Category subCategory) {
			if ( Category == null ) {
				Category = subCategory;
			} else {
				Category.AddSubCategory(subCategory);
			}
		}

		/// <summary>
		/// Keeps an ID that is non-blank after trimming. Otherwise it walks Subcategory to the end
		/// of the chain, e.g. root "1" with child "17" gives "17". Category must be set in that
		/// case.
		/// </summary>
		public void getID() {
			if ( ID != null && !string.IsNullOrEmpty(ID.Trim()) ) {
				return;
			}
			ID = getID(Category);
		}

        private string getID(Category category)
        {
            if (category.Subcategory == null)
            {
                return category.ID;
            }
            else
            {
                return getID(category.Subcategory);
            }            
        }
    }
}
