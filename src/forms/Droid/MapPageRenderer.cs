/*
 * Shows the Forms map page on Android by starting a separate native activity that hosts a Google
 * map fragment. That activity adds or reuses a fragment tagged "map" and asks for the map
 * asynchronously, with a flag so only one request is pending at a time. When the map is ready it
 * hooks up camera, marker and info-window events and centres on the locator's position. Each
 * camera move sends the visible bounds to the map model. AddAnnotationForPlace adds a marker for
 * each place and records its id so a tapped info window can be traced back to its place.
 */
using Android.App;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Android.Gms.Maps.Model;
using Android.Gms.Maps;
using System;
using System.Collections.Generic;
using zalraRen.Core;

[assembly: ExportRenderer(typeof(zalraRen.forms.MapPage), typeof(zalraRen.forms.Droid.MapPageRenderer))]

namespace zalraRen.forms.Droid
{
    /// <summary>
    /// Draws nothing itself; each time the Forms element changes it starts MapActivity from the
    /// hosting activity's context.
    /// </summary>
    public class MapPageRenderer : PageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            var activity = Context as Android.App.Activity;
            var intent = new Intent(Context, typeof(MapActivity));
            activity.StartActivity(intent);
        }
    }


    public static class LocatorExtensionsAndroid
    {
        /// <summary>
        /// Converts a shared location to the Google Maps LatLng used for camera centring and marker
        /// positions.
        /// </summary>
        public static Android.Gms.Maps.Model.LatLng ToLatLng(this ILocation loc)
        {
            return new Android.Gms.Maps.Model.LatLng(loc.Latitude, loc.Longitude);
        }
    }

    [Activity(Label = "MapActivity")]
    public class MapActivity : Android.App.Activity, IOnMapReadyCallback, IMapModelDelegate
    {
        #region Instance Variables
        protected MapPage _mapPage;

        protected MapFragment _mapFragment;
        protected GoogleMap _map;
        protected MapModel _mapModel;
        /// <summary>
        /// True between GetMapAsync and OnMapReady, so a second InitMapFragment call from OnResume
        /// does not request the map again.
        /// </summary>
        protected bool _waitingForMapReady;

        /// <summary>
        /// Marker id to place, filled when markers are added and read when an info window is
        /// tapped.
        /// </summary>
        protected Dictionary<string, IPlace> _markerMap;
        #endregion

        #region Object Lifetime
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            this._markerMap = new Dictionary<string, IPlace>(128);

            this._mapModel = new MapModel(this);

            // The layout must be set first because the new fragment is added into the container
            // with the map id.
            SetContentView(Resource.Layout.MapFragment);

            // build the map fragment
            this.InitMapFragment();
        }

        void InitMapFragment()
        {
            // Reuses a fragment already registered under the "map" tag, such as one restored by
            // the fragment manager, instead of adding a duplicate.
            this._mapFragment = FragmentManager.FindFragmentByTag("map") as MapFragment;

            if (this._mapFragment == null)
            {
                GoogleMapOptions mapOptions = new GoogleMapOptions()
                    .InvokeMapType(GoogleMap.MapTypeTerrain)
                    .InvokeZoomControlsEnabled(true)
                    .InvokeCompassEnabled(true);

                FragmentTransaction fragTx = FragmentManager.BeginTransaction();
                this._mapFragment = MapFragment.NewInstance(mapOptions);
                fragTx.Add(Resource.Id.map, this._mapFragment, "map");
                fragTx.Commit();
            }


            // Only the first call with no map and no pending request asks for one.
            if (this._map == null && !this._waitingForMapReady)
            {
                this._waitingForMapReady = true;
                this._mapFragment.GetMapAsync(this);
            }
        }

        protected void OnMapMarkerClicked(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            // Opens the info window on a marker tap, so the next tap on the window can open place
            // details.
            e.Marker.ShowInfoWindow();
        }

        protected void OnMapInfoWindowClicked(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // Finds the place for the tapped marker by its id, then starts PlacePage.
            IPlace place = this._markerMap[e.Marker.Id];
            var theIntent = new Intent(this, typeof(PlacePage));

            this.StartActivity(theIntent);
        }

        public void OnMapReady(GoogleMap map)
        {
            // Clears the pending flag; if a map is already attached the new one is ignored, so
            // handlers are not subscribed twice.
            this._waitingForMapReady = false;
            if (this._map == null)
            {
                this._map = map;
                this._map.CameraChange += this.OnMapCameraChanged;
                this._map.MarkerClick += this.OnMapMarkerClicked;
                this._map.InfoWindowClick += this.OnMapInfoWindowClicked;

                // Zoom level 12, centred on the locator's current position.
                CameraUpdate camera = CameraUpdateFactory.NewLatLngZoom(ServiceLocator.theLocator.Location.ToLatLng(), 12);
                this._map.MoveCamera(camera);
            }
        }

        protected void OnMapCameraChanged(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            LatLngBounds bounds = this._map.Projection.VisibleRegion.LatLngBounds;
            // Bounds are passed southwest corner first, then northeast, each as latitude then
            // longitude.
            this._mapModel.SearchForPlaces(bounds.Southwest.Latitude, bounds.Southwest.Longitude, bounds.Northeast.Latitude, bounds.Northeast.Longitude);
        }

        public object AddAnnotationForPlace(IPlace place)
        {
            MarkerOptions options = new MarkerOptions();
            options.SetPosition(place.ToLatLng());
            options.SetTitle(place.Name);
            
            // Anchor at horizontal centre and bottom edge, so the icon's bottom tip sits on the
            // place's coordinates.
            options.Anchor(0.5f, 1);
            // The icon is decoded from the place category's image stream.
            BitmapDescriptor descriptor = BitmapDescriptorFactory.FromBitmap(Android.Graphics.BitmapFactory.DecodeStream(place.PlaceCategory.MapIconImageStream));
            options.SetIcon(descriptor);
            Marker marker = this._map.AddMarker(options);

            this._markerMap.Add(marker.Id, place);

            // Returned as object so the model's delegate interface stays platform-neutral.
            return marker;
        }

        public void ClearAllAnnotations()
        {
        }

        #endregion

        #region Overrides

        protected override void OnResume()
        {
            base.OnResume();

            // build the map fragment
            this.InitMapFragment();
        }
        #endregion

        #region Location Notifications
        protected void OnLocationChanged(object sender, ILocator e)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Subscribed here and removed in OnStop, so the static locator holds no handler while
            // the activity is stopped.
            ServiceLocator.theLocator.LocationChanged += OnLocationChanged;
        }

        protected override void OnStop()
        {
            base.OnStop();

            ServiceLocator.theLocator.LocationChanged -= OnLocationChanged;
        }

        #endregion
    }
}
