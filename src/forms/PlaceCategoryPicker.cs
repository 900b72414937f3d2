/*
 * Picker over all place categories, preselecting the one whose Identifier equals that of the
 * current category. Matching is by identifier, so a different instance of the same category still
 * matches.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{
	public class PlaceCategoryPicker : ExtendedPicker<PlaceCategory>
	{
		public PlaceCategoryPicker(PlaceCategory currentPlaceCategory)
		{
			List<PlaceCategory> categories = PlaceCategory.PlaceCategories.ToList();
			SourceItems = categories;
			SetDisplayOptions(categories.Select(p => p.LocalizedName));

			Title = "Category:";
			SelectedItem = categories.Find(t => t.Identifier.Equals(currentPlaceCategory.Identifier));
		}
	}
}
