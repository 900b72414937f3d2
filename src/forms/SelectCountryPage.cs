/*
 * Lists the given countries by localized name and passes the tapped country to the callback. The
 * page does not pop itself, so the callback is left to handle navigation.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using zalraRen.Core;
using Newtonsoft.Json.Linq;

namespace zalraRen.forms
{
	public class SelectCountryPage : OLContentPage
	{
		protected Action<Country> _onCountrySelected;
		protected List<Country> _countries;
		protected ListView _listView;

		public SelectCountryPage(List<Country> countries, Action<Country> countrySelected)
		{
			Title = "Select Country";
			_onCountrySelected = countrySelected;

			_countries = countries;

			_listView = new ListView();
			_listView.ItemsSource = _countries;
			_listView.ItemTemplate = new DataTemplate(typeof(TextCell));
			_listView.ItemTemplate.SetBinding(TextCell.TextProperty, "LocalizedName");
			_listView.ItemTemplate.SetValue(TextCell.TextColorProperty, ColorScheme.ListViewItemTextColor);
			_listView.ItemSelected += OnItemSelected;

			StackLayout stack = new StackLayout();
			stack.Children.Add(_listView);

			Content = stack;
		}

		protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
				// The item is read before clearing, because clearing sets SelectedItem to null and
				// raises ItemSelected again, which the null check then ignores.
				Country c = _listView.SelectedItem as Country;
				_listView.SelectedItem = null;
				// The callback is called without a null check, so one must always be supplied.
				_onCountrySelected(c);
			}
		}
	}
}
