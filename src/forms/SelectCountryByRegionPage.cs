/*
 * First step of country selection. Lists the regions loaded from the metadata database by
 * localized name. Tapping a region pushes a SelectCountryPage for that region's countries and
 * hands on the same callback.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using zalraRen.Core;
using Newtonsoft.Json.Linq;

namespace zalraRen.forms
{
	public class SelectCountryByRegionPage : OLContentPage
	{
		protected Action<Country> _onCountrySelected;
		protected List<zalraRen.Core.Region> _regions;
		protected ListView _listView;

		public SelectCountryByRegionPage(Action<Country> countrySelected)
		{
			Title = "Select Region";
			_onCountrySelected = countrySelected;

			_regions = zalraRen.Core.MetadataDBConnection.DBConnection.GetAll<zalraRen.Core.Region>();

			_listView = new ListView();
			_listView.ItemsSource = _regions;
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
				zalraRen.Core.Region r = _listView.SelectedItem as zalraRen.Core.Region;
				// Clearing lets the same row be tapped again after returning; the ItemSelected
				// this raises with a null item is ignored by the check above.
				_listView.SelectedItem = null;
				// The callback is not called here; SelectCountryPage calls it once a country is
				// chosen.
				SelectCountryPage selectCountryPage = new SelectCountryPage(r.Countries, _onCountrySelected);
				Navigation.PushAsync(selectCountryPage);
			}
		}
	}
}
