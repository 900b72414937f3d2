/*
 * Holds the set of categories allowed for display, keyed by Identifier. The set starts from device
 * preferences, and replacing it writes the new set back to them. A set of the categories' server
 * ids is built on demand and discarded whenever the categories change.
 */
using System.Collections.Generic;
using System.Linq;

namespace zalraRen.Core
{
	public class PlaceFilter
	{
		// PlaceCategories that this filter allows to be displayed
		protected Dictionary<string, PlaceCategory> permittedCategories;
		protected HashSet<int> permittedCategoryIds;

		public IEnumerable<PlaceCategory> PermittedCategories
		{
			get { return this.permittedCategories.Values; }
		}

		public HashSet<int> PermittedCategoryIds
		{
			get
			{
				if (permittedCategoryIds == null)
				{
					// Built on first read. SetPermittedCategories resets the cache to null so the
					// set is rebuilt from the new categories.
					permittedCategoryIds = new HashSet<int>(permittedCategories.Select(placeCategory => placeCategory.Value.ServerModelId));
				}
				return permittedCategoryIds;
			}
		}

		public PlaceFilter()
		{
			permittedCategories = new Dictionary<string, PlaceCategory>();
			this.permittedCategoryIds = null;
			// Get from preferences
			foreach (var p in DevicePreferences.thePreferences.PermittedPlaceCategoryFilter)
			{
				// Dictionary.Add throws if two categories share an Identifier.
				permittedCategories.Add(p.Identifier, p);
			}
		}

		public void SetPermittedCategories(IEnumerable<PlaceCategory> categories)
		{
			permittedCategories.Clear();
			foreach (var p in categories)
			{
				permittedCategories.Add(p.Identifier, p);
			}
			// Preferences receive the same sequence, and the constructor reads it back from them.
			DevicePreferences.thePreferences.PermittedPlaceCategoryFilter = categories;
			this.permittedCategoryIds = null;
		}

		public bool IsPermittedCategory(PlaceCategory category)
		{
			return this.permittedCategories.ContainsKey(category.Identifier);
		}

        public bool IsFilterApplied
        {
            get
            {
                // Compares counts only. For example, 12 permitted out of 12 stored categories
                // means no filter, and 11 out of 12 means a filter is applied.
                return !(this.permittedCategories.Count == PlaceCategory.PlaceCategoriesCount);
            }
        }
	}
}
