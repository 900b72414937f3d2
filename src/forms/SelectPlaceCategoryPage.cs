/*
 * Page listing every place category with PlaceCategoryCell. Picking a row clears the selection and
 * passes the chosen category to the action given at construction.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{
	public class SelectPlaceCategoryPage : OLContentPage
	{
    protected List<PlaceCategory> _categories;
    protected Action<PlaceCategory> _selectedAction;
    protected ListView _listView;
    
    public PlaceCategory SelectedCategory { get; set; }
		
		public SelectPlaceCategoryPage (Action<PlaceCategory> action)
		{
      Title = "Select Place Category";
      
      // The list is copied once at construction.
      _categories = PlaceCategory.PlaceCategories.ToList();

      _selectedAction = action;
      
      _listView = new ListView();
			_listView.ItemTemplate = new DataTemplate(typeof(PlaceCategoryCell));
			_listView.RowHeight = PlaceCategoryCell.CELL_HEIGHT;
			_listView.ItemsSource = _categories;
			_listView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				OnListViewItemSelected();
			};
      
			StackLayout stackLayout = new StackLayout();
			stackLayout.Children.Add(_listView);

			Content = stackLayout;
		}
    
    /// <summary>
    /// Setting SelectedItem to null raises ItemSelected again, and that repeat call stops at the
    /// null check. Clearing the selection lets the same row be picked again. When no action was
    /// given, the selection is left in place.
    /// </summary>
    public async void OnListViewItemSelected()
    {
      if (_listView.SelectedItem != null)
      {
        PlaceCategory category = _listView.SelectedItem as PlaceCategory;
        if (_selectedAction != null)
        {
          _listView.SelectedItem = null;
          if (true) // useless if/else clause to shut up compiler warning!
            _selectedAction(category);
        }
      }
    }
	}
}
