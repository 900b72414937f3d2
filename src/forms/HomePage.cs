/*
 * Builds the main menu page as a scrollable column of tappable rows that open the other pages. The
 * map, list and check-in rows first pass through a location-permission check and navigate only if
 * it is granted. The page keeps a static reference to itself and records whether it is on screen
 * and its last allocated size, so other code can read these through its public properties. The
 * constructor also registers a handler that marks unobserved task exceptions as observed.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

using Xamarin.Essentials;

using zalraRen.Core;

namespace zalraRen.forms
{
    public class HomePage : OLContentPage
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently built HomePage and stays null
        /// until one is built.
        /// </summary>
        protected static HomePage _theHomePage;

        /// <summary>
        /// These three fields are written only by the lifecycle overrides below; until the first
        /// appearance and size allocation they hold false and 0.
        /// </summary>
        protected bool			_isDisplaying;
        protected double		_height;
        protected double		_width;

        public static HomePage	theHomePage { get { return _theHomePage; } }
        public bool				IsDisplaying { get { return _isDisplaying; } }
        public double			PageWidth { get { return _width; } }
        public double			PageHeight { get { return _height; } }


        public HomePage() : base()
        {
            _theHomePage = this;

            // TaskScheduler.UnobservedTaskException is a static event, so every HomePage
            // construction adds another handler. Calling SetObserved keeps a faulted task that
            // nobody awaited from being treated as unhandled.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                e.SetObserved();
            };

            Title = "Main Menu";

            int spacerHeight = 10;

            // Both branches give these variables a view, so the Children list below gets the same
            // number of entries whatever the setting. When offline maps are off, the two
            // zero-height boxes take no visible space.
            View offlineMapButton = null;
            View offlineMapSpacer = null;

            // if OfflineMaps is enabled, then allow user to view Offline Map of all places in local database
            if (DevicePreferences.thePreferences.OfflineMapsEnabled)
            {
                offlineMapSpacer = new BoxView() { HeightRequest = spacerHeight };
                offlineMapButton = CreateMenuItem("Offline Map", "Browse places on a map",
                                           null,
                                            OnOfflineMapTapped);
            }
            else
            {
                offlineMapSpacer = new BoxView() { HeightRequest = 0 };
                offlineMapButton = new BoxView() { HeightRequest = 0 };
            }

            // The scroll view lets the menu scroll when it is taller than the screen.
            ScrollView pageScrollView = new ScrollView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Groups are separated by 10-unit empty boxes and by 2-unit light gray boxes that
            // serve as divider lines.
            StackLayout pageStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new BoxView() { HeightRequest = spacerHeight },
                    CreateMenuItem("Map", "Browse places on a map",
                                    "FindPlacesIcon.png",	// because of org issues, PNG files are in 'Assets'
                                    OnMapTapped),
                    offlineMapSpacer,
                    offlineMapButton,
                    new BoxView() { HeightRequest = spacerHeight },
                    CreateMenuItem("List", "See a list of nearby places",
                                            null, OnListTapped),
                    new BoxView() { HeightRequest = spacerHeight },
                    new BoxView() { BackgroundColor = ColorScheme.LightGray, HeightRequest = 2},
                    new BoxView() { HeightRequest = spacerHeight },
                    CreateMenuItem("Check-in", "Add a place, update your travel history",
                                                "AddPlacesIcon.png",	// because of org issues, PNG files are in 'Assets'
                                                OnCheckInTapped),
                    new BoxView() { HeightRequest = spacerHeight },
                    CreateMenuItem("Check-in history", "View the places you've visited",
                                            null, OnCheckInHistoryTapped),
                    new BoxView() { HeightRequest = spacerHeight },
                    new BoxView() { BackgroundColor = ColorScheme.LightGray, HeightRequest = 2 },
                    new BoxView() { HeightRequest = spacerHeight },
                    CreateMenuItem("Settings", "Settings, preferences & utilities",
                                                "GearsIcon.png",	// because of org issues, PNG files are in 'Assets'
                                                OnSettingsTapped),
                    new BoxView() { HeightRequest = spacerHeight },
                    CreateMenuItem("Help Center", "Having trouble? Check here!",
                                            null, OnHelpCenterTapped)
                }
            };

            pageScrollView.Content = pageStack;

            Content = pageScrollView;
        }



        /// <summary>
        /// Builds one menu row: an icon on the left, then the bold title with its caption stacked
        /// beside it. A tap anywhere on the row runs cmdAction. Passing a null icon puts a blank
        /// box of the same 64-unit width in its place, so titles with and without icons line up.
        /// </summary>
        protected View CreateMenuItem(string title, string caption, string icon, Action cmdAction)
        {
            StackLayout rowStack = new StackLayout()
            {
                Padding = new Thickness(5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            Label titleLabel = new Label()
            {
                Text = title,
                FontAttributes = FontAttributes.Bold,
            };

            Label captionLabel = new Label()
            {
                Text = caption
            };

            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Small, titleLabel);
            captionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, captionLabel);

            int iconWidth = 64;

            if (icon != null)
            {
                // The stream factory is only called when the image source is loaded, not when this
                // row is built.
                Image iconImage = new Image
                {
                    Source = ImageSource.FromStream(() => FileUtil.GetAssetStream(icon)),
                    // Standard Size
                    WidthRequest = iconWidth
                };
            

                rowStack.Children.Add(iconImage);
            }
            else
            {
                rowStack.Children.Add(new BoxView() { WidthRequest = iconWidth, });
            }

            rowStack.Children.Add(
                new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { titleLabel, captionLabel }
                }
            );

            rowStack.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(cmdAction)
                }
            );

            return rowStack;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // IsDisplaying is true from appearing until the next disappearing.
            _isDisplaying = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _isDisplaying = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // These hold the most recent size given to the page by the layout system.
            _width = width;
            _height = height;
        }

        public void OnOfflineMapTapped()
        {
            Navigation.PushAsync(new OfflineMapPage());
        }

        /// <summary>
        /// Returns true only when the final status is Granted. If the current status is already
        /// Granted, it returns at once. If it is Denied, an explanation is shown and the permission
        /// is still requested. Any other status goes straight to the request. If an exception is
        /// thrown, an error alert is shown and the last status read decides the result, so an
        /// exception thrown by the first check leaves Unknown and gives false.
        /// </summary>
        protected async Task<bool> CheckAndRequestLocationPermission()
        {
            var status = PermissionStatus.Unknown;

            try
            {
                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                if (status == PermissionStatus.Denied)
                {
                    await DisplayAlert("Location Required", "We need to access your location to show you nearby places. Enable location on your device to use this feature.", "OK");
                }

                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error requesting location permissions: " + ex.Message, "OK");
            }

            return (status == PermissionStatus.Granted);
        }

        /// <summary>
        /// The map, list and check-in handlers push their page only after the permission check
        /// succeeds; otherwise the tap does nothing further.
        /// </summary>
        public async void OnMapTapped()
        {
            if (await CheckAndRequestLocationPermission())
            {
                await Navigation.PushAsync(new NativeMapPage());
            }
        }

        
        public async void OnListTapped()
        {
            if (await CheckAndRequestLocationPermission())
            {
                await Navigation.PushAsync(new PlaceListPage());
            }
        }

        public async void OnCheckInTapped()
        {
            if (await CheckAndRequestLocationPermission())
            {
                await Navigation.PushAsync(new CheckInToPlaceListPage());
            }
        }

        /// <summary>
        /// History, settings and help need no location, so they navigate without a permission
        /// check.
        /// </summary>
        public void OnCheckInHistoryTapped()
        {
            Navigation.PushAsync(new CheckInHistoryPage());
        }

        public void OnSettingsTapped()
        {
            Navigation.PushAsync(new SettingsPage());
        }

        public void OnHelpCenterTapped()
        {
            Navigation.PushAsync(new HelpCenterPage());
        }

        public void OnDonateTapped()
        {
            // The address is handed to the device to open outside the app.
            Device.OpenUri(new Uri("http://www.zalraren.example/donate/"));
        }

    }

}
