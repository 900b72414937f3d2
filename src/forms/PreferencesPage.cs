/*
 * Edits the device preferences: auto-sync, units, GPS format, e-mail and blog address. The
 * constructor fills each control from the shared preferences object. Edits stay in the controls
 * until Save copies every value back into that object. The Save Changes button calls SaveProfile,
 * which saves and then leaves the page.
 */
using Xamarin.Forms;

using zalraRen.Core;


namespace zalraRen.forms
{
    public class PreferencesPage : OLContentPage
	{
        protected Switch                            _autoSynchronizeSwitch;
        protected ListSelectionView<UnitsType>      _unitsType;
        protected ListSelectionView<GPSUnitsType>   _gpsUnitsType;
        protected Entry                             _emailEntry;
        protected Entry                             _blogEntry;

        /// <summary>
        /// Holds the shared preferences instance, read once in the constructor and written back in
        /// Save.
        /// </summary>
        private DevicePreferences                   prefs;

        public PreferencesPage()
		{
			Title = "Preferences";

            prefs = DevicePreferences.thePreferences;

            _autoSynchronizeSwitch = new Switch() { IsToggled = prefs.AutoSynchronize, HorizontalOptions = LayoutOptions.FillAndExpand };

            // Both selectors receive this page, a localized label and the current value. The GPS
            // selector also receives its own display options, while the units selector passes null
            // for that argument.
            _unitsType = ListSelectionView<UnitsType>.CreateListSelectionViewForEnum(this, Localizer.GetString("prefs.units"), prefs.Units, null);
            _gpsUnitsType = ListSelectionView<GPSUnitsType>.CreateListSelectionViewForEnum(this,
                                                                                           Localizer.GetString("prefs.gpsformat"),
                                                                                           prefs.GpsUnits,
                                                                                           GpsUnits.GetDisplayOptions());

            // The Text properties start from the stored values. The placeholders only show while a
            // field is empty.
            _emailEntry = new Entry()
            {
                Text = prefs.Email,
                Keyboard = Keyboard.Email,
                Placeholder = "someone@mail.example",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _blogEntry = new Entry()
            {
                Text = prefs.BlogUrl,
                Keyboard = Keyboard.Url,
                Placeholder = "myroadblog.example",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Top to bottom: the auto-sync row in a frame without a shadow, the two unit
            // selectors, the e-mail and blog fields each under a label, then the save button.
            StackLayout pageStack = new StackLayout()
            {
                Children = {
                        new Frame() {
                            HasShadow = false, Padding=5,
                            Content = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children = {
                                                new Label()
                                                {
                                                    Text = Localizer.GetString("prefs.autosync"),
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    VerticalOptions = LayoutOptions.FillAndExpand
                                                },
                                                _autoSynchronizeSwitch
                                            }
                                            }
                                        },
						_unitsType,
                        _gpsUnitsType,
                        new Label() { Text = "E-mail:" },
                        _emailEntry,
                        new Label() { Text = "Blog:" },
                        _blogEntry,
                        new Button()
                        {
                            Text = "Save Changes",
                            Command = new Command(SaveProfile)
                        }
                    }
            };

            Content = pageStack;
        }

        /// <summary>
        /// Copies all five control values into the preferences at once. Nothing is written while
        /// the user edits, so leaving the page another way discards the changes.
        /// </summary>
        public void Save()
        {
            prefs.Email = _emailEntry.Text;
            prefs.BlogUrl = _blogEntry.Text;
            prefs.Units = _unitsType.SelectedValue;
            prefs.GpsUnits = _gpsUnitsType.SelectedValue;
            prefs.AutoSynchronize = _autoSynchronizeSwitch.IsToggled;
        }

        public void SaveProfile()
        {
            Save();
            // Popping after Save returns to the previous page. The pop is not awaited.
            Navigation.PopAsync();
        }
    }
}
