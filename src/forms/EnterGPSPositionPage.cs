/*
 * A page for editing a latitude, longitude and altitude, laid out according to the GPS format
 * stored in device preferences. LoadContent builds the entry fields for the current format and
 * decides which degree, minute, second and hemisphere controls exist; the rest of the class tells
 * which fields are present by checking them for null. The Latitude, Longitude and Altitude
 * properties read the fields back and combine them into signed decimal degrees and meters. Save
 * validates the fields for the current format, builds a new Location, passes it to the callback
 * given to the constructor and pops the page. When the page reappears after the format picker
 * changed, the preference is updated and the layout is rebuilt.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{
	public class EnterGPSPositionPage : OLContentPage
	{
		/// <summary>
		/// Receives the newly built location when Save passes validation.
		/// </summary>
		public delegate void LocationSetDelegate(ILocation location);
		
		/// <summary>
		/// The picker's choice is not applied when it changes; OnAppearing compares it with the
		/// stored preference and rebuilds the page if they differ.
		/// </summary>
		protected ListSelectionView<GPSUnitsType> _gpsUnitsView;
		
		/// <summary>
		/// Each hemisphere view holds a 1.0 or -1.0 multiplier. Both views are null in the Simple
		/// format, where the sign is typed into the degrees field.
		/// </summary>
		protected ListSelectionView<Double> _latitudeHemisphereView;
		protected Entry _latitudeDegreesEntry;
		/// <summary>
		/// Minutes and seconds entries exist only in formats that show them; otherwise they stay
		/// null and count as 0 in Latitude and Longitude.
		/// </summary>
		protected Entry _latitudeMinutesEntry;
		protected Entry _latitudeSecondsEntry;
		
		protected ListSelectionView<Double> _longitudeHemisphereView;
		protected Entry _longitudeDegreesEntry;
		protected Entry _longitudeMinutesEntry;
		protected Entry _longitudeSecondsEntry;
		
		protected Entry _altitudeEntry;

		/// <summary>
		/// May be null, in which case Save does nothing.
		/// </summary>
		protected LocationSetDelegate _onLocationSet;
		/// <summary>
		/// Source of the displayed values. Edits in the fields are never written back here; only
		/// OnAutoSetButtonTapped replaces it.
		/// </summary>
		protected ILocation _location;

		/// <summary>
		/// The location must be non-null because LoadContent reads it straight away.
		/// </summary>
		public EnterGPSPositionPage(LocationSetDelegate onLocationSet, ILocation location)
		{
			Title = "GPS Coordinates";
			_onLocationSet = onLocationSet;
			_location = location;
			LoadContent();
		}
		
		public void LoadContent()
		{		
			// All optional fields are reset because LoadContent runs again from OnAppearing.
			// Without the reset, entries from a previous format would stay non-null, and Latitude
			// and Longitude would add their stale minutes or seconds.
			_latitudeHemisphereView = null;
			_longitudeHemisphereView = null;
			
			_latitudeDegreesEntry = null;
			_latitudeMinutesEntry = null;
			_latitudeSecondsEntry = null;
			
			_longitudeDegreesEntry = null;
			_longitudeMinutesEntry = null;
			_longitudeSecondsEntry = null;
			
			// Altitude is shown in local distance units with one decimal. isGPS is false, so
			// Completed rewrites it using the current culture rather than the GPS number format.
			_altitudeEntry = CreateEntryView("Elevation", Units.ConvertDistanceMeters(_location.Altitude).ToString("N1"), false, true);
				
			switch (DevicePreferences.thePreferences.GpsUnits)
			{
				case GPSUnitsType.Simple:
					// Simple format: a single signed decimal value per axis, with five decimals
					// and the default keyboard.
					_latitudeDegreesEntry = CreateEntryView(null, _location.Latitude.ToGPSString("N5"), true, false);
					_longitudeDegreesEntry = CreateEntryView(null, _location.Longitude.ToGPSString("N5"), true, false);
				break;
				
				case GPSUnitsType.Hemisphere_D_M_S:
					_latitudeHemisphereView = CreateLatitudeHemisphereView();
					_longitudeHemisphereView = CreateLongitudeHemisphereView();
				
					// Degrees and minutes are floored so that only the seconds field carries the
					// fraction, and the three parts add back up in Latitude.
					_latitudeDegreesEntry = CreateEntryView("Degrees", Math.Floor(_location.LatitudeDegrees()).ToGPSString("N0"));
					_longitudeDegreesEntry = CreateEntryView("Degrees", Math.Floor(_location.LongitudeDegrees()).ToGPSString("N0"));
				
					_latitudeMinutesEntry = CreateEntryView("Minutes", Math.Floor(_location.LatitudeMinutes()).ToGPSString("N0"));
					_longitudeMinutesEntry = CreateEntryView("Minutes", Math.Floor(_location.LongitudeMinutes()).ToGPSString("N0"));
				
					_latitudeSecondsEntry = CreateEntryView("Seconds", _location.LatitudeSeconds().ToGPSString("N2"));
					_longitudeSecondsEntry = CreateEntryView("Seconds", _location.LongitudeSeconds().ToGPSString("N2"));
				break;
				
				case GPSUnitsType.Hemisphere_D_M:
					_latitudeHemisphereView = CreateLatitudeHemisphereView();
					_longitudeHemisphereView = CreateLongitudeHemisphereView();
				
					_latitudeDegreesEntry = CreateEntryView("Degrees", Math.Floor(_location.LatitudeDegrees()).ToGPSString("N0"));
					_longitudeDegreesEntry = CreateEntryView("Degrees", Math.Floor(_location.LongitudeDegrees()).ToGPSString("N0"));
				
					// In the D_M format, minutes keep their fraction to three decimals because
					// there is no seconds field.
					_latitudeMinutesEntry = CreateEntryView("Minutes", _location.LatitudeMinutes().ToGPSString("N3"));
					_longitudeMinutesEntry = CreateEntryView("Minutes", _location.LongitudeMinutes().ToGPSString("N3"));
				break;
				
				case GPSUnitsType.Hemisphere_D:
					_latitudeHemisphereView = CreateLatitudeHemisphereView();
					_longitudeHemisphereView = CreateLongitudeHemisphereView();
				
					// In the D format, the whole value goes in the degrees field with five
					// decimals.
					_latitudeDegreesEntry = CreateEntryView("Degrees", _location.LatitudeDegrees().ToGPSString("N5"));
					_longitudeDegreesEntry = CreateEntryView("Degrees", _location.LongitudeDegrees().ToGPSString("N5"));
				break;
			}
			
			DevicePreferences prefs = DevicePreferences.thePreferences;
			_gpsUnitsView = ListSelectionView<GPSUnitsType>.CreateListSelectionViewForEnum(this, "GPS Format", prefs.GpsUnits, GpsUnits.GetDisplayOptions());

			StackLayout latitudeValuesLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			StackLayout longitudeValuesLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			
			// Minute and second entries, with their unit labels, are added only if the format
			// created them.
			latitudeValuesLayout.Children.Add(_latitudeDegreesEntry);
			latitudeValuesLayout.Children.Add(new Label { Text = "°" });
			if (_latitudeMinutesEntry != null)
			{
				latitudeValuesLayout.Children.Add(_latitudeMinutesEntry);
				latitudeValuesLayout.Children.Add(new Label { Text = "'" });
			}
			if (_latitudeSecondsEntry != null)
			{
				latitudeValuesLayout.Children.Add(_latitudeSecondsEntry);
				latitudeValuesLayout.Children.Add(new Label { Text = "\"" });
			}
			
			longitudeValuesLayout.Children.Add(_longitudeDegreesEntry);
			longitudeValuesLayout.Children.Add(new Label { Text = "°" });
			if (_longitudeMinutesEntry != null)
			{
				longitudeValuesLayout.Children.Add(_longitudeMinutesEntry);
				longitudeValuesLayout.Children.Add(new Label { Text = "'" });
			}
			if (_longitudeSecondsEntry != null)
			{
				longitudeValuesLayout.Children.Add(_longitudeSecondsEntry);
				longitudeValuesLayout.Children.Add(new Label { Text = "\"" });
			}
			
			StackLayout latitudeLayout = new StackLayout();
			if (_latitudeHemisphereView != null)
			{
				latitudeLayout.Children.Add(_latitudeHemisphereView);
			}
			latitudeLayout.Children.Add(latitudeValuesLayout);
			
			StackLayout longitudeLayout = new StackLayout();
			if (_longitudeHemisphereView != null)
			{
				longitudeLayout.Children.Add(_longitudeHemisphereView);
			}
			longitudeLayout.Children.Add(longitudeValuesLayout);
			
			// The altitude label follows the distance-unit preference: "fasl" for English units
			// and "masl" for anything else.
			string altitudeUnits = "masl";
			if (prefs.Units == UnitsType.English)
			{
				altitudeUnits = "fasl";
			}
			
			ScrollView scrollView = new ScrollView();
			StackLayout mainLayout = new StackLayout { Padding = new Thickness(5) };
			mainLayout.Children.Add(_gpsUnitsView);
			mainLayout.Children.Add(new Label { Text = String.Format("Altitude ({0}):", altitudeUnits) });
			mainLayout.Children.Add(_altitudeEntry);
			mainLayout.Children.Add(new Label { Text = "Latitude:" });
			mainLayout.Children.Add(latitudeLayout);
			mainLayout.Children.Add(new Label { Text = "Longitude:" });
			mainLayout.Children.Add(longitudeLayout);
			mainLayout.Children.Add(new Button { Text = "Set Values To Current GPS Location", Command = new Command(OnAutoSetButtonTapped) });
			mainLayout.Children.Add(new Button { Text = "Save", Command = new Command(OnSaveButtonTapped) });
			scrollView.Content = mainLayout;
			
			Content = scrollView;
		}
		
		/// <summary>
		/// Index into the hemisphere options: 0 (North) for latitude &gt;= 0, including 0 itself,
		/// and 1 (South) otherwise. RefreshValues uses it to reselect the picker.
		/// </summary>
		protected int GetLatitudeHemisphereValue()
		{
			return _location.Latitude >= 0.0 ? 0 : 1;
		}
		
		/// <summary>
		/// The option values are multipliers that Latitude applies to the unsigned sum of the
		/// fields.
		/// </summary>
		protected ListSelectionView<double> CreateLatitudeHemisphereView()
		{
			double[] options = new double[]{1.0, -1.0};
			string[] displayOptions = new string[]{"North", "South"};
			int currentValue = (_location.Latitude >= 0.0) ? 0 : 1;	// GPS values are ordered for display (north/south) and not math (1/-1)
			return new ListSelectionView<double>(this, "Hemisphere", options.ToList(), currentValue, displayOptions.ToList());	
		}

		protected int GetLongitudeHemisphereValue()
		{
			return _location.Longitude >= 0.0 ? 0 : 1;
		}
		
		protected ListSelectionView<double> CreateLongitudeHemisphereView()
		{
			double[] options = new double[]{1.0, -1.0};
			string[] displayOptions = new string[]{"East", "West"};
			int currentValue = (_location.Longitude >= 0) ? 0 : 1;	// GPS values are ordered for display (east/west) and not math (1/-1)
			return new ListSelectionView<double>(this, "Hemisphere", options.ToList(), currentValue, displayOptions.ToList());	
		}
		
		/// <summary>
		/// isGPS chooses which parser the Completed handler uses. The defaults suit the degree,
		/// minute and second fields.
		/// </summary>
		protected Entry CreateEntryView(string caption, string value, bool isGPS = true, bool useNumericKeyboard = true)
		{
			Entry entry = new Entry { Text = value, Keyboard = useNumericKeyboard ? Keyboard.Numeric : Keyboard.Default };
			
			entry.HorizontalOptions = LayoutOptions.FillAndExpand;
			
			entry.Completed += delegate(object sender, EventArgs eArgs)
			{
				if (isGPS)
				{
					// Completed rewrites the text in canonical form. GPS fields use the shared GPS
					// number format, and text they cannot read is left for Save to report. Other
					// fields use the current culture, so the altitude is read back the same way it
					// was written.
					bool error = false;
					Double value = ParseGPSDouble(entry.Text, out error);
					if (!error)
						entry.Text = String.Format(ILocationExtensions.GPSNumberFormatInfo, "{0}", value);
					return;
				}
				// ParseDouble yields 0 for text it cannot read, so unreadable altitude text is
				// replaced with "0" rather than being kept for Save to report.
				entry.Text = String.Format("{0}", ParseDouble(entry.Text));
			};
			
			return entry;
		}	

		/// <summary>
		/// Uses the same per-format formatting as LoadContent, but writes into the existing entries
		/// and pickers instead of creating new ones.
		/// </summary>
		protected void RefreshValues()
		{
			_altitudeEntry.Text = Units.ConvertDistanceMeters(_location.Altitude).ToString("N1");
				
			switch (DevicePreferences.thePreferences.GpsUnits)
			{
				case GPSUnitsType.Simple:
					_latitudeDegreesEntry.Text = _location.Latitude.ToGPSString("N5");
					_longitudeDegreesEntry.Text = _location.Longitude.ToGPSString("N5");
				break;
				
				case GPSUnitsType.Hemisphere_D_M_S:
					_latitudeHemisphereView.SelectedOption = GetLatitudeHemisphereValue();
					_longitudeHemisphereView.SelectedOption = GetLongitudeHemisphereValue();
				
					_latitudeDegreesEntry.Text = Math.Floor(_location.LatitudeDegrees()).ToGPSString("N0");
					_longitudeDegreesEntry.Text = Math.Floor(_location.LongitudeDegrees()).ToGPSString("N0");
				
					_latitudeMinutesEntry.Text = Math.Floor(_location.LatitudeMinutes()).ToGPSString("N0");
					_longitudeMinutesEntry.Text = Math.Floor(_location.LongitudeMinutes()).ToGPSString("N0");
				
					_latitudeSecondsEntry.Text = _location.LatitudeSeconds().ToGPSString("N2");
					_longitudeSecondsEntry.Text = _location.LongitudeSeconds().ToGPSString("N2");
				break;
				
				case GPSUnitsType.Hemisphere_D_M:
					_latitudeHemisphereView.SelectedOption = GetLatitudeHemisphereValue();
					_longitudeHemisphereView.SelectedOption = GetLongitudeHemisphereValue();
				
					_latitudeDegreesEntry.Text = Math.Floor(_location.LatitudeDegrees()).ToGPSString("N0");
					_longitudeDegreesEntry.Text = Math.Floor(_location.LongitudeDegrees()).ToGPSString("N0");
				
					_latitudeMinutesEntry.Text = _location.LatitudeMinutes().ToGPSString("N3");
					_longitudeMinutesEntry.Text = _location.LongitudeMinutes().ToGPSString("N3");
				break;
				
				case GPSUnitsType.Hemisphere_D:
					_latitudeHemisphereView.SelectedOption = GetLatitudeHemisphereValue();
					_longitudeHemisphereView.SelectedOption = GetLongitudeHemisphereValue();
				
					_latitudeDegreesEntry.Text = _location.LatitudeDegrees().ToGPSString("N5");
					_longitudeDegreesEntry.Text = _location.LongitudeDegrees().ToGPSString("N5");
				break;
			}
		}
		
		/// <summary>
		/// The rebuild reads from _location, so any unsaved edits in the fields are replaced by the
		/// stored location's values.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			
			DevicePreferences prefs = DevicePreferences.thePreferences;
			if (_gpsUnitsView != null && prefs.GpsUnits != _gpsUnitsView.SelectedValue)
			{
				prefs.GpsUnits = _gpsUnitsView.SelectedValue;
				LoadContent();
			}
		}

		/// <summary>
		/// Adds degrees, minutes/60 and seconds/3600, then applies the hemisphere sign. For
		/// example, South with 45, 30 and 36 gives -(45 + 0.5 + 0.01) = -45.51. Missing fields
		/// count as 0 and the sign defaults to +1 when there is no picker. The value is recomputed
		/// from the text on every read.
		/// </summary>
		public Double Latitude
		{
			get
			{
				Double hemisphere = 1.0;
				Double latitudeDegrees = 0.0, latitudeMinutes = 0.0, latitudeSeconds = 0.0;
				
				if (_latitudeHemisphereView != null) hemisphere = _latitudeHemisphereView.SelectedValue;
				if (_latitudeDegreesEntry != null) latitudeDegrees = ParseGPSDouble(_latitudeDegreesEntry.Text);
				if (_latitudeMinutesEntry != null) latitudeMinutes = ParseGPSDouble(_latitudeMinutesEntry.Text);
				if (_latitudeSecondsEntry != null) latitudeSeconds = ParseGPSDouble(_latitudeSecondsEntry.Text);
				
				return hemisphere * (latitudeDegrees + (latitudeMinutes / 60.0) + (latitudeSeconds / 3600.0));
			}
		}
		
		/// <summary>
		/// Same calculation as Latitude, using the longitude fields and the East/West multiplier.
		/// </summary>
		public Double Longitude
		{
			get
			{
				Double hemisphere = 1.0;
				Double longitudeDegrees = 0.0, longitudeMinutes = 0.0, longitudeSeconds = 0.0;
				
				if (_longitudeHemisphereView != null) hemisphere = _longitudeHemisphereView.SelectedValue;
				if (_longitudeDegreesEntry != null) longitudeDegrees = ParseGPSDouble(_longitudeDegreesEntry.Text);
				if (_longitudeMinutesEntry != null) longitudeMinutes = ParseGPSDouble(_longitudeMinutesEntry.Text);
				if (_longitudeSecondsEntry != null) longitudeSeconds = ParseGPSDouble(_longitudeSecondsEntry.Text);
				
				return hemisphere * (longitudeDegrees + (longitudeMinutes / 60.0) + (longitudeSeconds / 3600.0));
			}
		}
		
		/// <summary>
		/// NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding
		/// whitespace, but not group separators. Text such as "1,234" is therefore an error. On
		/// failure TryParse leaves value at 0, so the return value is 0 whenever error is set.
		/// </summary>
		public static Double ParseGPSDouble(string text, out Boolean error)
		{
			Double value = 0.0;
			error = false;
			
			try
			{
				// Text that TryParse cannot read is an error; an empty field reads as 0.
				error = !Double.TryParse(text, global::System.Globalization.NumberStyles.Float, ILocationExtensions.GPSNumberFormatInfo, out value) && !String.IsNullOrWhiteSpace(text);
			}
			catch (Exception exception)
			{
				ErrorUtil.LogWarn(exception, "Exception while parsing double: '{0}'", text);
				error = true;
			}
			
			return value;
		}
		
		/// <summary>
		/// For callers that treat unreadable text as 0 without needing the error flag.
		/// </summary>
		public static Double ParseGPSDouble(string text)
		{
			bool error = false;
			return ParseGPSDouble(text, out error);
		}
		
		/// <summary>
		/// Uses the current culture with default number styles and has no error flag. Unreadable
		/// altitude becomes 0 and is never reported at Save.
		/// </summary>
		public static Double ParseDouble(string text)
		{
			Double value = 0.0;
			
			try
			{
				Double.TryParse(text, out value);
			}
			catch (Exception exception)
			{
				ErrorUtil.LogWarn(exception, "Exception while parsing double: '{0}'", text);
			}
			
			return value;
		}
		
		public Double Altitude
		{
			get
			{
				// Reverses the display conversion, turning local units back into meters.
				return Units.ConvertDistanceLocalToMeters(ParseDouble(_altitudeEntry.Text));
			}
		}

		/// <summary>
		/// Replaces the stored location with the service locator's current GPS position and
		/// overwrites every field, including altitude.
		/// </summary>
		public void OnAutoSetButtonTapped()
		{
			_location = ServiceLocator.theLocator.GPSLocation;
			RefreshValues();
		}

		/// <summary>
		/// The range is half-open, [min, max): minutes of 59.999 pass but 60 fails, and in Simple
		/// format a latitude of -90 passes but 90 fails. A null entry counts as valid, so no
		/// field-presence check is needed.
		/// </summary>
		protected bool ValidateEntry(Entry entry, string name, Double minValue, Double maxValue)
		{
			bool success = true;
			if (entry != null)
			{
				bool parsingError = false;
				Double value = ParseGPSDouble(entry.Text, out parsingError);
				
				string outOfBoundsError = null;
				if (parsingError)
				{
					success = false;
					outOfBoundsError = "Error parsing value";
				}
				else if (value < minValue)
				{
					success = false;
					outOfBoundsError = String.Format("Value is out of bounds ({0} to {1})", minValue.ToString("N0"), maxValue.ToString("N0"));
				}
				else if (value >= maxValue)
				{
					success = false;
					outOfBoundsError = String.Format("Value is out of bounds ({0} to {1})", minValue.ToString("N0"), maxValue.ToString("N0"));
				}
				
				if (!success)
				{
					string msg = String.Format("Oops..  It doesn't look like you entered a valid value for the {0} field.  Details: {1}", name, outOfBoundsError);
					
					ContentPageHelpers.ShowValidationErrorForView(this, msg, entry);
				}
			}
			
			return success;
		}

		/// <summary>
		/// The comparison is absolute and strict; with the default tolerance, 0.000009 counts as
		/// equal to 0 but 0.00001 does not.
		/// </summary>
		protected bool ApproximatelyEquals(Double Value, Double RefValue, Double Accuracy = 0.00001) 
		{
			return Math.Abs(Value - RefValue) < Accuracy;
		}

		protected bool ValidateLocation()
		{
			bool isLocationValid = true;
			
			switch (DevicePreferences.thePreferences.GpsUnits)
			{
				case GPSUnitsType.Simple:
					// The && chains stop at the first failing field, so only one validation error
					// is shown at a time.
					isLocationValid = ValidateEntry(_latitudeDegreesEntry, "Latitude", -90.0, 90.0) && ValidateEntry(_longitudeDegreesEntry, "Longitude", -180.0, 180.0);
				break;
				
				case GPSUnitsType.Hemisphere_D_M_S:
					// Hemisphere formats require non-negative parts because the sign comes from
					// the picker; a typed minus sign fails validation.
					isLocationValid = 
					    ValidateEntry(_latitudeDegreesEntry,     "Latitude", 0.0, 90.0) && 
						ValidateEntry(_latitudeMinutesEntry,     "Latitude Minutes", 0.0, 60.0) && 
						ValidateEntry(_latitudeSecondsEntry,     "Latitude Seconds", 0.0, 60.0) && 
						ValidateEntry(_longitudeDegreesEntry, "Longitude", 0.0, 180.0) &&
						ValidateEntry(_longitudeMinutesEntry, "Longitude Minutes", 0.0, 60.0) && 
						ValidateEntry(_longitudeSecondsEntry, "Longitude Seconds", 0.0, 60.0);
				break;
				
				case GPSUnitsType.Hemisphere_D_M:
					isLocationValid = 
						ValidateEntry(_latitudeDegreesEntry,     "Latitude", 0.0, 90.0) && 
						ValidateEntry(_latitudeMinutesEntry,     "Latitude Minutes", 0.0, 60.0) && 
						ValidateEntry(_longitudeDegreesEntry, "Longitude", 0.0, 180.0) &&
						ValidateEntry(_longitudeMinutesEntry, "Longitude Minutes", 0.0, 60.0);
				break;
				
				case GPSUnitsType.Hemisphere_D:
					isLocationValid = 
						ValidateEntry(_latitudeDegreesEntry, "Latitude", 0.0, 90.0) && 
						ValidateEntry(_longitudeDegreesEntry, "Longitude", 0.0, 180.0);
				break;
			}
			
			// These checks run only after every field passed. A latitude or longitude within
			// 0.00001 of zero is rejected, so points on the equator or prime meridian cannot be
			// saved.
			if (isLocationValid)
			{
				if (ApproximatelyEquals(Latitude, 0.0))
				{
					string msg = String.Format("Oops..  It doesn't look like you entered a valid value for the Latitude field");
								
					ContentPageHelpers.ShowValidationErrorForView(this, msg, _latitudeDegreesEntry);
					
					isLocationValid = false;
				}
				else if (ApproximatelyEquals(Longitude, 0.0))
				{
					string msg = String.Format("Oops..  It doesn't look like you entered a valid value for the Longitude field");
									
					ContentPageHelpers.ShowValidationErrorForView(this, msg, _longitudeDegreesEntry);
					
					isLocationValid = false;
				}
				else if (ApproximatelyEquals(Latitude, 8.937552) && ApproximatelyEquals(Longitude, 8.937552))
				{
					string msg = String.Format("Oops..  It doesn't look like the values for the Latitude and Longitude fields are valid");
								
					ContentPageHelpers.ShowValidationErrorForView(this, msg, _latitudeDegreesEntry);
					
					isLocationValid = false;
				}
			}
			
			return isLocationValid;
		}

		/// <summary>
		/// With no callback, nothing is validated or saved. On success the callback receives a
		/// Location built from the fields, with altitude in meters, and the page is popped without
		/// awaiting the navigation.
		/// </summary>
		public void OnSaveButtonTapped()
		{
			if (_onLocationSet != null)
			{
				if (ValidateLocation())
				{
					ILocation location = new Location(
						Latitude,
						Longitude,
						Altitude
					);
					
					_onLocationSet(location);
					
					Navigation.PopAsync();
				}
			}
		}
	}
}
