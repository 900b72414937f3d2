/*
 * A full page that lists display strings for choosing one option. Selecting a row passes its index
 * to the caller's callback and pops the page. The index is found by the row's text, so _options
 * and _displayOptions must be parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;


namespace zalraRen.forms
{
    /// <summary>
    /// Row model for the picker list. Its Name property is what the ListSelectionPage template binds to.
    /// </summary>
    public class ListSectionPageItem
    {
        public string Name { get; set; }

        public ListSectionPageItem(string Name)
        {
            this.Name = Name;
        }
    }

    public class ListSelectionPage<T> : OLContentPage
	{
		protected List<T> _options;
		protected List<string> _displayOptions;
		protected string _name;
		protected int _selectedIndex;
		protected Action<int> _itemSelectedAction;
		protected ListView _listView;

		/// <summary>
		/// Reads _options at the index last chosen, or at the constructor's index if nothing has
		/// been chosen yet.
		/// </summary>
		public T SelectedValue
		{ 
			get
			{
				return _options[_selectedIndex];
			}
		}
		 
		public ListSelectionPage(string title, List<T> options, int selectedIndex, Action<int> itemSelectedAction, List<string> displayOptions)
		{

			this.Title = title;
			this._options = options;
			this._displayOptions = displayOptions;
			this._selectedIndex = selectedIndex;
            this._itemSelectedAction = itemSelectedAction;

            
            this._listView = new ListView { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            _listView.ItemTemplate = new DataTemplate(typeof(TextCell));
		    _listView.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
            _listView.ItemTemplate.SetValue(TextCell.TextColorProperty, ColorScheme.ListViewItemTextColor);

            var items = _displayOptions.Select(name => new ListSectionPageItem(name));

            _listView.ItemsSource = items.ToArray();


            this._listView.ItemSelected += OnItemSelected;


            var stackLayout = new StackLayout();
            stackLayout.Children.Add(this._listView);
			this.Content = stackLayout;
		}

		protected void OnOptionSelected()
		{
		}

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
            }
            
            // Finds the row by its text, so duplicate display strings resolve to the first match.
            // The callback runs before PopAsync, while this page is still on top.
            int index = this._displayOptions.IndexOf((e.SelectedItem as ListSectionPageItem).Name);
            
            this._selectedIndex = index;
            this._itemSelectedAction(this._selectedIndex);
            this.Navigation.PopAsync();
        }
        
	}
}
