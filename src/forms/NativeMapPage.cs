/*
 * Shows a Google map with markers for places near the camera. MapModel fetches places one grid
 * cell at a time, and this page acts as its delegate to create and clear markers. OnMapReady keeps
 * the first GoogleMap it receives, hooks camera, marker and info-window events, centers on the
 * user and runs a search, and each camera change repeats that search. When the visible corners are
 * farther apart than MIN_MAP_DISTANCE_TO_DISPLAY_PLACES, all markers are removed and a zoom prompt
 * is shown instead. While the page is visible, a timer toggles a no-connectivity banner. On return
 * from the filter page, the search runs again if the permitted categories changed.
 */
#region

using System.Collections.Generic;
using System.Timers;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using zalraRen.Core;
using zalraRen.forms.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using CameraUpdate = Android.Gms.Maps.CameraUpdate;
using CameraUpdateFactory = Android.Gms.Maps.CameraUpdateFactory;
using Color = Xamarin.Forms.Color;
using Location = zalraRen.Core.Location;
using MapSpan = Xamarin.Forms.Maps.MapSpan;
using Timer = System.Timers.Timer;

#endregion

namespace zalraRen.forms
{
    public class NativeMapPage : OLContentPage, IMapModelDelegate
    {
        #region Protected Properties

        protected MapModel _mapModel;

        protected OLMap _formsMap;
        protected Label _zoomForPlacesLabel;
        protected Label _filterPromptLabel;
        protected Label _connectivityLabel;
        protected IMapModelDelegate _forwardMapModelDelegate;
        protected Timer _connectivityTimer;
        /// <summary>
        /// Copy of the permitted category ids taken when the filter page opens. OnAppearing
        /// compares it with the live filter and then sets it back to null.
        /// </summary>
        protected HashSet<int> _prevCategoryFilter;

        /// <summary>
        /// Corners of the last search, kept so OnAppearing can repeat it under a new filter; both
        /// start at 0,0 until the first search.
        /// </summary>
        protected Location _screenMin = new Location(0, 0);
        protected Location _screenMax = new Location(0, 0);
        protected ILocator _locator;

        protected GoogleMap _map;
        /// <summary>
        /// Marker Id to place, filled in AddAnnotationForPlace and read when an info window is
        /// tapped.
        /// </summary>
        protected Dictionary<string, IPlace> _markerMap;

        /// <summary>
        /// Not referenced; the zoom-in check uses the distance constant below.
        /// </summary>
        const float MIN_ZOOM_LEVEL_TO_DISPLAY_PLACES = 8;
        /// <summary>
        /// Largest distance between the south-west and north-east corners, in the unit
        /// Location.DistanceBetween returns, at which places are loaded.
        /// </summary>
        const double MIN_MAP_DISTANCE_TO_DISPLAY_PLACES = 700;

        /// <summary>
        /// Keyed by category identifier plus "_open" or "_closed", so each category's image is
        /// decoded at most once per state.
        /// </summary>
        private Dictionary<string, BitmapDescriptor> _placeCategoryIconsCache = new Dictionary<string, BitmapDescriptor>();

        public GoogleMap Map
        {
            get => _map;
        }

        #endregion Protected Properties

        #region Constructor

        /// <summary>
        /// Without Google Play services only a message label is shown and LoadMapLayout never runs,
        /// so the map, model, locator and labels stay null.
        /// </summary>
        public NativeMapPage()
        {
            Title = "Map";
            _markerMap = new Dictionary<string, IPlace>(128);

            if (MainActivity.theMainActivity.IsGooglePlayServicesInstalled)
            {
                LoadMapLayout();
            }
            else
            {
                var label = new Label
                {
                    Text = "Please install or update google play services.",
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 24
                };
                Content = label;
            }
        }

        /// <summary>
        /// Builds the map with three overlay labels, adds the Filter toolbar item and creates the
        /// MapModel with this page as its delegate. The labels are input-transparent, so touches
        /// pass through them to the map.
        /// </summary>
        protected void LoadMapLayout()
        {
            _locator = ServiceLocator.theLocator;

            _zoomForPlacesLabel = new Label()
            {
                Text = "Zoom in to view places",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                InputTransparent = true
            };

            _filterPromptLabel = new Label()
            {
                Text = "PLACE FILTER APPLIED",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Red,
                Opacity = 0.33,
                InputTransparent = true
            };

            _connectivityLabel = new Label()
            {
                Text = "NO INTERNET - MAP MAY NOT LOAD",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Red,
                Opacity = 0.5,
                InputTransparent = true
            };

            // Starts centered on the locator's current position with a 3-mile radius; OLMap is
            // handed this page.
            _formsMap = new OLMap(this, MapSpan.FromCenterAndRadius(_locator.Location.GetPosition(), Distance.FromMiles(3)))
            {
                IsShowingUser = true,
                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var stack = new RelativeLayout();
            // The map fills the layout and the labels added after it sit on top: the zoom prompt
            // along the top edge, the filter banner 60 units above the bottom, and the
            // connectivity banner in the bottom 30.
            stack.Children.Add(_formsMap,
                Constraint.RelativeToParent((parent) => { return 0; }),
                Constraint.RelativeToParent((parent) => { return 0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            stack.Children.Add(_filterPromptLabel,
                Constraint.RelativeToParent((parent) => { return 0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - 60; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return 30; }));

            stack.Children.Add(_zoomForPlacesLabel,
                Constraint.RelativeToParent((parent) => { return 0; }),
                Constraint.RelativeToParent((parent) => { return 0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return 30; }));

            stack.Children.Add(_connectivityLabel,
                Constraint.RelativeToParent((parent) => { return 0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - 30; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return 30; }));

            Content = stack;

            ToolbarItems.Add(new ToolbarItem("Filter", null, FilterPlaceCategories, ToolbarItemOrder.Primary, 0));

            _mapModel = new MapModel(this);

            _filterPromptLabel.IsVisible = _mapModel.Filter.IsFilterApplied;

            // Check connectivity before we display the label
            _connectivityLabel.IsVisible = false;
        }

        #endregion

        #region Life Cycle

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ServiceLocator.theLocator.LocationChanged += OnLocationChanged;

            // A non-null copy means the filter page was opened from here. If the category set
            // differs, the cached cells and markers are dropped and the last region is searched
            // again under the new filter.
            if (null != _prevCategoryFilter && !_prevCategoryFilter.SetEquals(_mapModel.Filter.PermittedCategoryIds))
            {
                _mapModel.Clear();
                ClearAllAnnotations();
                SearchForPlacesOnScreen(_screenMin.Latitude, _screenMin.Longitude, _screenMax.Latitude, _screenMax.Longitude);
            }
            // Cleared so the comparison runs once for each trip to the filter page.
            _prevCategoryFilter = null;

            if (null != _filterPromptLabel && _mapModel != null)
            {
                _filterPromptLabel.IsVisible = _mapModel.Filter.IsFilterApplied;
            }

            // OnDisappearing disposes the timer and sets it to null, so each appearance starts a
            // fresh one. The banner stays hidden until the first tick, 10 seconds later.
            if (_connectivityTimer == null)
            {
                // Check every 10 seconds since this view is opened
                _connectivityTimer = new Timer(10000);
                _connectivityTimer.AutoReset = true;
                _connectivityTimer.Elapsed += OnConnectivityTimerElapsed;
                _connectivityTimer.Start();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ServiceLocator.theLocator.LocationChanged -= OnLocationChanged;

            if (_connectivityTimer != null)
            {
                _connectivityTimer.Elapsed -= OnConnectivityTimerElapsed;
                _connectivityTimer.Stop();
                _connectivityTimer.Dispose();
                _connectivityTimer = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the reachability check
        /// runs there and only the label change is posted to the UI thread.
        /// </summary>
        protected void OnConnectivityTimerElapsed(object sender, ElapsedEventArgs args)
        {
            var isConnected = Network.theNetwork.IsHostReachable;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (null != _connectivityLabel)
                {
                    _connectivityLabel.IsVisible = !isConnected;
                }
            });
        }

        #endregion

        #region Filtering

        private void FilterPlaceCategories()
        {
            // Copied into a new set so that changes the filter page makes to PermittedCategoryIds
            // do not alter the copy.
            _prevCategoryFilter = new HashSet<int>(_mapModel.Filter.PermittedCategoryIds);
            Navigation.PushAsync(new FilterPlaceCategoryPage(null, _mapModel.Filter));
        }

        #endregion Filtering

        #region Location

        protected void OnLocationChanged(object sender, ILocator e)
        {
        }

        #endregion Location

        #region Places

        /// <summary>
        /// Stores the corners for later reuse, then either loads the cells in view or, when zoomed
        /// out past the limit, removes every marker, empties the model's caches and the marker map,
        /// and shows the zoom prompt.
        /// </summary>
        public void SearchForPlacesOnScreen(double minLat, double minLng, double maxLat, double maxLng)
        {
            _screenMin.Latitude = minLat;
            _screenMin.Longitude = minLng;
            _screenMax.Latitude = maxLat;
            _screenMax.Longitude = maxLng;

            if (Location.DistanceBetween(_screenMin, _screenMax) <= MIN_MAP_DISTANCE_TO_DISPLAY_PLACES)
            {
                if (true == _zoomForPlacesLabel.IsVisible)
                {
                    _zoomForPlacesLabel.IsVisible = false;
                }

                _mapModel.SearchForPlaces(minLat, minLng, maxLat, maxLng);
            }
            else
            {
                if (false == _zoomForPlacesLabel.IsVisible)
                {
                    _zoomForPlacesLabel.IsVisible = true;
                }

                // The values are the Marker objects returned by AddAnnotationForPlace, which is
                // why the foreach cast holds.
                foreach (Marker annotation in _mapModel.PlaceAnnotations.Values)
                {
                    annotation.Remove();
                }

                _mapModel.Clear();
                _markerMap.Clear();
            }
        }

        /// <summary>
        /// Does nothing until OnMapReady has stored the map. It passes the visible bounds with the
        /// south-west corner as the minimum and the north-east corner as the maximum.
        /// </summary>
        public void SearchForPlacesOnScreen()
        {
            if (null != _map)
            {
                var bounds = _map.Projection.VisibleRegion.LatLngBounds;
                SearchForPlacesOnScreen(bounds.Southwest.Latitude, bounds.Southwest.Longitude, bounds.Northeast.Latitude, bounds.Northeast.Longitude);
            }
        }

        #endregion Places

        #region Annotations

        /// <summary>
        /// Draws the source into a new bitmap of the same size and config through a zero-saturation
        /// color matrix, leaving the source bitmap untouched.
        /// </summary>
        public Bitmap AndroidBitmapToGrayscale(Bitmap bmpOriginal)
        {
            int height = bmpOriginal.Height;
            Bitmap bmpGrayscale = Bitmap.CreateBitmap(bmpOriginal.Width, height, bmpOriginal.GetConfig());
            Canvas canvas = new Canvas(bmpGrayscale);
            Paint paint = new Paint();
            ColorMatrix cm = new ColorMatrix();
            cm.SetSaturation(0);
            ColorMatrixColorFilter colorMatrixFilter = new ColorMatrixColorFilter(cm);
            paint.SetColorFilter(colorMatrixFilter);
            canvas.DrawBitmap(bmpOriginal, 0, 0, paint);
            return bmpGrayscale;
        }

        /// <summary>
        /// Returns null for a null place. Closed places get a grayscale copy of their category
        /// icon, and each variant is cached under its own key.
        /// </summary>
        private BitmapDescriptor AndroidGetIconForPlace(IPlace place)
        {
            BitmapDescriptor descriptor = null;

            if (null != place)
            {
                var placeOpen = place.IsPlaceOpenForBusiness();
                var key = place.PlaceCategory.Identifier + (placeOpen ? "_open" : "_closed");
                if (_placeCategoryIconsCache.ContainsKey(key))
                {
                    descriptor = _placeCategoryIconsCache[key];
                }
                else
                {
                    var bitmap = BitmapFactory.DecodeStream(place.PlaceCategory.MapIconImageStream);
                    if (!placeOpen)
                    {
                        bitmap = AndroidBitmapToGrayscale(bitmap);
                    }
                    descriptor = BitmapDescriptorFactory.FromBitmap(bitmap);
                    _placeCategoryIconsCache[key] = descriptor;
                }
            }

            return descriptor;
        }

        /// <summary>
        /// Called by MapModel for each newly loaded place and needs _map to be set. Anchor (0.5, 1)
        /// puts the icon's bottom centre on the place's position. Dictionary.Add throws if the
        /// marker Id is already recorded.
        /// </summary>
        public object /* Marker */AddAnnotationForPlace(IPlace place)
        {
            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(place.ToLatLng());
            markerOptions.SetTitle(place.Name);
            markerOptions.Anchor(0.5f, 1.0f);
            markerOptions.SetIcon(AndroidGetIconForPlace(place));
            var marker = _map.AddMarker(markerOptions);
            _markerMap.Add(marker.Id, place);
            return marker;
        }

        /// <summary>
        /// Also reached through MapModel.Clear via the delegate. It needs _map, and GoogleMap.Clear
        /// removes every marker at once.
        /// </summary>
        public void ClearAllAnnotations()
        {
            if (null != _forwardMapModelDelegate)
            {
                _forwardMapModelDelegate.ClearAllAnnotations();
            }
            _map.Clear();
        }

        protected void OnMapMarkerClicked(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            e.Marker.ShowInfoWindow();
        }

        /// <summary>
        /// Looks up the place by marker Id; an Id missing from _markerMap throws
        /// KeyNotFoundException.
        /// </summary>
        protected void OnMapInfoWindowClicked(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var placePage = new PlacePage(_markerMap[e.Marker.Id]);
            Navigation.PushAsync(placePage);
        }

        /// <summary>
        /// Only the first map is stored and wired, so later calls attach no second set of handlers.
        /// The camera jumps to zoom 12 on the user's location before the first search.
        /// </summary>
        public void OnMapReady(GoogleMap map)
        {
            if (_map == null)
            {
                _map = map;
                _map.CameraChange += OnMapCameraChanged;
                _map.MarkerClick += OnMapMarkerClicked;
                _map.InfoWindowClick += OnMapInfoWindowClicked;
                _map.MyLocationEnabled = true;

                CameraUpdate mUpdate = CameraUpdateFactory.NewLatLngZoom(ServiceLocator.theLocator.Location.ToLatLng(), 12.0f);
                _map.MoveCamera(mUpdate);

                SearchForPlacesOnScreen();
            }
        }
        #endregion Annotations

        /// <summary>
        /// Runs on every pan or zoom; cells already loaded are served from MapModel's cache rather
        /// than queried again.
        /// </summary>
        protected void OnMapCameraChanged(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            SearchForPlacesOnScreen();
        }
    }
}
