/*
 * Lists places near _location, which it inherits, and fills _places by asking PlaceHelper for
 * places within a radius that doubles until enough are found. The Filter toolbar item opens
 * FilterPlaceCategoryPage with this page's own _filter. A snapshot of the permitted category ids
 * is taken first, so OnAppearing reloads only if the filter changed. Load More widens the radius
 * and queries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{
	public class PlaceListPage : PlaceListBasePage
	{
		/// <summary>
		/// Not null only from the moment the filter page is opened until the next OnAppearing.
		/// </summary>
		protected HashSet<int> _prevCategoryFilter;
		protected double _searchRadius;
		protected PlaceFilter _filter;
		
		public PlaceListPage()
		{
			Title = "Nearby Places";
			
			_searchRadius = 10;
			
			_filter = new PlaceFilter();	

			Button loadMoreButton = new Button { Text = "Load More" };
			loadMoreButton.Command = new Command(OnLoadMoreTapped);
			
			_listView.Footer = loadMoreButton;
			
			LoadContent();
			
			ToolbarItems.Add(new ToolbarItem("Filter", null, FilterPlaceCategories, ToolbarItemOrder.Secondary, 0));
			_filterPromptLabel.IsVisible = _filter.IsFilterApplied;
		}

		private void FilterPlaceCategories()
		{
			_prevCategoryFilter = new HashSet<int>(_filter.PermittedCategoryIds);
			Navigation.PushAsync(new FilterPlaceCategoryPage(null, _filter));
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The snapshot is null on the first appearance, so nothing reloads then. It is reset
			// afterwards, so returning from a PlacePage does not reload either.
			if ((_prevCategoryFilter != null) && (!_prevCategoryFilter.SetEquals(_filter.PermittedCategoryIds)))
			{
				PopulateTable();
				Reload();
			}
			_prevCategoryFilter = null;

			if (_filterPromptLabel != null)
			{
				_filterPromptLabel.IsVisible = _filter.IsFilterApplied;
			}
		}
		
		public override void PopulateTable()
		{
			base.PopulateTable();
			
			// Queries at most 9 times and stops once 10 or more places come back. Starting from
			// 10, the radii tried are 10, 20, 40 and so on up to 2560. _searchRadius keeps the
			// last radius actually queried, so the next search starts from it.
			int iterations = 1;
			double radiusAttempt = _searchRadius;
			List<IPlace> places = null;
			while((places == null || places.Count < 10) && (iterations < 10))
			{
				_searchRadius = radiusAttempt;
				
				places = PlaceHelper.thePlaceHelper.GetPlacesInRadius(_location.Latitude, _location.Longitude, radiusAttempt, _filter, false);

				iterations++;
				radiusAttempt *= 2;
			}
			_places = places;
		}
		
		protected void OnLoadMoreTapped()
		{
			// Load More adds 100 before the doubling starts. For example, 40 becomes 140; if 140
			// already yields 10 places, it is used as is.
			_searchRadius += 100;
			
			PopulateTable();
			Reload();
		}
		
		public override void OnPlaceTapped(Core.IPlace place)
		{
			Navigation.PushAsync(new PlacePage(place));
		}
	}
}
