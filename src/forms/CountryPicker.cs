/*
 * Shows the chosen country as a tappable label. A tap pushes the region and then the country
 * selection pages. The chosen country is stored in the device preferences when not null, shown in
 * the label and sent to SelectedItemChanged. The navigation stack then pops back to the parent
 * page.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using zalraRen.Core;

namespace zalraRen.forms
{
	public class CountryPicker : Label
	{
		public Country SelectedCountry
		{
			get;
			set;
		}

		protected ContentPageWeakRef _parentPage;

		public event EventHandler<Country> SelectedItemChanged;

		public CountryPicker(ContentPage parentPage, Country selectedCountry)
		{
			_parentPage = parentPage;
			SelectedCountry = selectedCountry;

			FontSize = Device.GetNamedSize(NamedSize.Large, this);
			FormattedText = StringUtil.GetLabelValueString("Country: ", selectedCountry?.LocalizedName);

			GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(OnPickerTapped)
			});
		}

		protected void OnPickerTapped()
		{
			// The callback is handed on through the region page to the country page, which calls
			// it when a country row is tapped.
			Navigation.PushAsync(new SelectCountryByRegionPage(OnCountrySelected));
		}

		protected void OnCountrySelected(Country country)
		{
			// A null country is not stored in the device preferences, and the label then shows no
			// country.
			if (country != null)
			{
				DevicePreferences.thePreferences.Country = country;
			}

			SelectedCountry = country;
			Text = "Country: " + SelectedCountry?.LocalizedName;

			if (SelectedItemChanged != null)
			{
				// Subscribers are told of the new country before the pop back to the parent page.
				SelectedItemChanged(this, SelectedCountry);
			}

			// pop back from selection
			Navigation.PopToPage((ContentPage)_parentPage);
		}
	}
}
