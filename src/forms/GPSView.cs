/*
 * Shows a location as a coordinate line, an altitude line and, in live mode, an accuracy line with
 * an auto-update switch, and lets the user replace the location through EnterGPSPositionPage. The
 * first constructor follows ServiceLocator.theLocator: it subscribes to the locator's
 * LocationChanged event and starts a repeating timer, and both redraw the labels. The second
 * constructor works on a private copy of a given location and never listens. Both modes send
 * results back through OnManualLocationSet and report them to the owner's delegate. Callers must
 * call StopListeningToLocation to detach from the locator and stop the timer.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;

using System.Threading.Tasks;
using System.Timers;

namespace zalraRen.forms
{
	public class GPSView : OLContentView
	{
		public delegate void LocationChangedDelegate(ILocation newLocation);

		protected ContentPageWeakRef _parentPage = null;
		protected Label _gpsCoordinatesLabel = null;
		protected Label _altitudeLabel = null;
		protected Label _detailLabel = null;
		protected Switch _autoUpdateLocationSwitch = null;
		protected bool _listeningToLocation = false;
		/// <summary>
		/// A non-null value means edit mode, and most methods branch on it.
		/// </summary>
		protected Location _editLocation = null;
		protected LocationChangedDelegate _onLocationChanged = null;
		protected System.Timers.Timer _timer = null;

		/// <summary>
		/// Edit mode returns the private copy; live mode returns the locator's current location.
		/// </summary>
		public Location Location { 
			get { 
				if (_editLocation != null) {
					return _editLocation;
				} else {
					return ServiceLocator.theLocator.Location;
				}
			}
		}

		public GPSView( ContentPage parentPage, LocationChangedDelegate onLocationChanged ) : base() {
			_onLocationChanged = onLocationChanged;
			_parentPage = parentPage;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.Start;
			ILocator ol = ServiceLocator.theLocator;

			_gpsCoordinatesLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
			_gpsCoordinatesLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			_gpsCoordinatesLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, _gpsCoordinatesLabel);

			_altitudeLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
			_altitudeLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, _altitudeLabel);
			_altitudeLabel.GestureRecognizers.Add (new TapGestureRecognizer () {
				Command = new Command (OnSwapUnitsTapped)
			});

			_detailLabel = new Label();
			_detailLabel.FontSize = Device.GetNamedSize (NamedSize.Small, _detailLabel);

			_autoUpdateLocationSwitch = new Switch { 
				IsToggled = ol.AutoUpdateLocation
			};

			_autoUpdateLocationSwitch.Toggled += new EventHandler<ToggledEventArgs>(OnAutoSetLocationChanged);

			TapGestureRecognizer setLocationTapped = new TapGestureRecognizer() {
				Command = new Command(OnGPSElementTapped)
			};

			_gpsCoordinatesLabel.GestureRecognizers.Add (setLocationTapped);

			Image imageEdit = new Image(){
				Source = ImageSource.FromStream (() => FileUtil.GetAssetStream ("edit_icon_64x64.png")),
				WidthRequest = 32,
				HeightRequest = 32
			};

			imageEdit.GestureRecognizers.Add (setLocationTapped);
				
			// Runs after every label it writes has been created, because in live auto-update mode
			// it sets _detailLabel without a null check.
			RefreshGPSElement ();
			StartListeningToLocation ();

			Image imageSwapFormat = createSwapFormatButton ();

			StackLayout stack = new StackLayout () {
				Spacing = 5,
				Children = {
					new Label{ Text = "Current Location:", BackgroundColor = ColorScheme.HeaderBackgroundColor },
					new Frame () {
						Padding = new Thickness (5, 5),
						Content = new StackLayout () {
							Children = {
								new StackLayout () {
									Orientation = StackOrientation.Horizontal,
									Children = {
										_gpsCoordinatesLabel,
										imageEdit,
										imageSwapFormat
									}
								},
								_altitudeLabel,
								_detailLabel,
								new StackLayout () {
									Orientation = StackOrientation.Horizontal,
									Children = {
										new Label{ 
											Text="Use GPS Location:", 
											VerticalTextAlignment = TextAlignment.Center,
											VerticalOptions = LayoutOptions.CenterAndExpand
 										},
										_autoUpdateLocationSwitch
									}
								},
								new BoxView { BackgroundColor = Color.Black, HeightRequest = 2 }
							}
						}
					}
				}
			};

			Content = stack;
		}

		/// <summary>
		/// Edit mode never creates _detailLabel or _autoUpdateLocationSwitch, so they stay null,
		/// and RefreshGPSElement reaches only its null-checked branch.
		/// </summary>
		public GPSView( ContentPage parentPage, LocationChangedDelegate onLocationChanged, ILocation location ) {
			_parentPage = parentPage;
			_onLocationChanged = onLocationChanged;
			// Copies the location, so manual edits change this view's copy and not the object the
			// caller passed in.
			_editLocation = new Location (location);
			_gpsCoordinatesLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
			_gpsCoordinatesLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			_gpsCoordinatesLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, _gpsCoordinatesLabel);

			TapGestureRecognizer setLocationTapped = new TapGestureRecognizer() {
				Command = new Command(OnGPSElementTapped)
			};

			_gpsCoordinatesLabel.GestureRecognizers.Add (setLocationTapped);

			_altitudeLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
			_altitudeLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, _altitudeLabel);
			_altitudeLabel.GestureRecognizers.Add (new TapGestureRecognizer () {
				Command = new Command (OnSwapUnitsTapped)
			});

			Image imageEdit = new Image(){
				Source = ImageSource.FromStream (() => zalraRen.Core.FileUtil.GetAssetStream ("edit_icon_64x64.png")),
				WidthRequest = 32,
				HeightRequest = 32
			};

			imageEdit.GestureRecognizers.Add (setLocationTapped);
			Image imageSwapFormat = createSwapFormatButton ();
			RefreshGPSElement ();
			StackLayout stack = new StackLayout () {
				Spacing = 5,
				Children = {
					new Label{ Text = "Location:", BackgroundColor = ColorScheme.HeaderBackgroundColor },
					new Frame () {
						Padding = new Thickness (5, 5),
						Content = new StackLayout () {
							Children = {
								new StackLayout () {
									Orientation = StackOrientation.Horizontal,
									Children = {
										_gpsCoordinatesLabel,
										imageEdit,
										imageSwapFormat
									}
								},
								_altitudeLabel,
								new BoxView { BackgroundColor = Color.Black, HeightRequest = 2 }
							}
						}
					}
				}
			};

			Content = stack;
		}

		protected Image createSwapFormatButton() {
			Image image = new Image {
				Source = ImageSource.FromStream (() => zalraRen.Core.FileUtil.GetAssetStream ("settings_icon_64x64.png")),
				WidthRequest = 32,
				HeightRequest = 32
			};

			image.GestureRecognizers.Add (new TapGestureRecognizer () {
				Command = new Command (OnSwapFormatTapped)
			});

			return image;
		}

		public void StartListeningToLocation() {
			// This guard prevents a second subscription and a second timer, and it keeps edit mode
			// from listening at all.
			if ( (!_listeningToLocation) && (_editLocation == null) ) {
				ServiceLocator.theLocator.LocationChanged += new EventHandler<ILocator>(OnLocationChanged);
				// The timer fires every 5000 ms until stopped, so the labels refresh even when the
				// locator raises no event.
				_timer = new System.Timers.Timer (5000);
				_timer.AutoReset = true;
				_timer.Elapsed += OnTimerElapsed;
				_timer.Start ();
				_listeningToLocation = true;
			}
		}

		public void StopListeningToLocation() {
			if (_listeningToLocation) {
				// A new delegate instance still unsubscribes, because delegates compare equal when
				// they have the same target and method.
				ServiceLocator.theLocator.LocationChanged -= new EventHandler<ILocator>(OnLocationChanged);
				if (_timer != null) {
					_timer.Stop ();
					_timer.Dispose ();
					_timer = null;
				}

				_listeningToLocation = false;
			}
		}

		protected void Dispose(bool disposing) {
			StopListeningToLocation ();
			if (_timer != null) {
				_timer.Stop ();
				_timer = null;
			}

			if (_gpsCoordinatesLabel != null) {
				_gpsCoordinatesLabel = null;
			}

			if (_autoUpdateLocationSwitch != null) {
				_autoUpdateLocationSwitch.Toggled -= new EventHandler<ToggledEventArgs> (OnAutoSetLocationChanged);
				_autoUpdateLocationSwitch = null;
			}
		}

		protected void OnTimerElapsed(Object sender, ElapsedEventArgs args) {
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the label updates are
			// sent to the UI thread.
			Device.BeginInvokeOnMainThread (() => {
				RefreshGPSElement();
			});
		}

		public bool AutoUpdateLocation{ get { return ServiceLocator.theLocator.AutoUpdateLocation; } }
		public void RefreshGPSElement() {
			
			_gpsCoordinatesLabel.Text = Location.LatLngString ();
			_altitudeLabel.Text = string.Format ("Altitude: {0}", Location.AltitudeString ());

			// Accuracy color and text appear only when the view follows the GPS; a manual or
			// edited location is drawn in black with a prompt instead.
			if (AutoUpdateLocation && (_editLocation == null)) {
				_gpsCoordinatesLabel.TextColor = ServiceLocator.theLocator.LocationAccuracyColor;
				_detailLabel.Text = ServiceLocator.theLocator.LocationAccuracyString;
			}
			else {
				_gpsCoordinatesLabel.TextColor = Color.Black;
				if (_detailLabel != null) {
					_detailLabel.Text = "Tap to set location";
				}
			}
		}

		public void OnAutoSetLocationChanged( object sender, Object args) {
			// Writes the switch state to the shared locator, so the change reaches every other
			// view that reads the setting.
			ServiceLocator.theLocator.AutoUpdateLocation = _autoUpdateLocationSwitch.IsToggled;
			RefreshGPSElement ();
			RaiseLocationChanged ();
		}

		public async Task<bool> ValidatePosition() {
			bool positionValid = true;
			if ( _editLocation == null ) {
				ILocator ol = ServiceLocator.theLocator;
				// DisplayAlert returns true for "Continue", so only "Wait for GPS" marks the
				// position invalid.
				if (!ol.GPSLockAcquired) {
					if (!await _parentPage.DisplayAlert ("", "GPS lock hasn't been acquired yet.  Would you like to continue anyways or wait for GPS lock?", "Continue", "Wait for GPS")) {
						positionValid = false;
					}
				}

				// Both coordinates close to zero count as having no fix. For example, 0.000005 and
				// -0.000003 fail even after the user chose Continue, while 0.000005 and 12.3 pass.
				// In edit mode the method always returns true.
				if ((Math.Abs(ol.Location.Latitude) < 0.00001f) && (Math.Abs(ol.Location.Longitude) < 0.00001f)) {
					await _parentPage.DisplayAlert("", "You must wait for a GPS lock to update your location or manually enter GPS coordinates.", "OK");
					positionValid = false;
				}
			}
			return positionValid;
		}

		public async void OnGPSElementTapped() {
			if ( AutoUpdateLocation && (_editLocation == null) ) {
				if ( await _parentPage.DisplayAlert("", "Would you like to manually enter a location?", "OK", "Cancel")) {
					// Turning the switch off raises Toggled, which runs OnAutoSetLocationChanged
					// and turns off auto-update on the locator before the entry page opens.
					_autoUpdateLocationSwitch.IsToggled = false;
					EnterGPSPositionPage page = new EnterGPSPositionPage(OnManualLocationSet, Location);
					// The push task is passed to Forget and not awaited, so this method returns
					// while the page is still opening.
					_parentPage.Navigation.PushAsync(page, true).Forget();
				}
			} else {
				EnterGPSPositionPage page = new EnterGPSPositionPage(OnManualLocationSet, Location);
				_parentPage.Navigation.PushAsync(page).Forget();
			}
		}

		public void OnManuallyEnterLocationTapped() {
			EnterGPSPositionPage page = new EnterGPSPositionPage(OnManualLocationSet, Location);
			_parentPage.Navigation.PushAsync(page, true);
		}
			
		/// <summary>
		/// The callback given to EnterGPSPositionPage. Edit mode updates the private copy; live
		/// mode sets the locator's manual location. It then redraws and notifies the owner.
		/// </summary>
		public void OnManualLocationSet(ILocation location) {
			if (_editLocation != null) {
				_editLocation.SetFromLocation (location);
			} else {
				ILocator ol = ServiceLocator.theLocator;
				ol.SetManualLocation (location);
			}

			RefreshGPSElement ();
			RaiseLocationChanged ();
		}

		protected void RaiseLocationChanged() {
			if (_onLocationChanged != null) {
				// The owner receives the Location property, which is the edited copy in edit mode
				// and the locator's location otherwise.
				_onLocationChanged (Location);
			}
		}

		protected void OnLocationChanged( object sender, ILocator l ) {
			// Locator events are ignored while auto-update is off, so a manually set location is
			// not overwritten by later GPS readings.
			if (AutoUpdateLocation) {
				RefreshGPSElement ();
				RaiseLocationChanged ();
			}
		}

		protected void OnSwapUnitsTapped()
		{
			// Moves the shared preference to its next units option, then redraws so the labels are
			// rebuilt with the new setting.
			DevicePreferences.thePreferences.NextUnitsOption ();
			RefreshGPSElement ();
		}

		protected void OnSwapFormatTapped()
		{
			// Moves to the next coordinate format and redraws; the change is stored in the shared
			// preferences, not in this view.
			DevicePreferences.thePreferences.NextGpsUnitsOption ();
			RefreshGPSElement ();
		}
	}
}
