// Stand-in for Google Play services' Android.Gms.Maps and Android.Gms.Maps.Model: a GoogleMap keeps
// its camera (the visible region follows from target, zoom and a phone-sized view by Web-Mercator
// maths), its markers and its events. Public members beyond Google's let the device show the markers
// and act as the user's touch: MapView.Map, GoogleMap.Markers, InfoWindowMarker, ClickMarker,
// ClickInfoWindow, ViewWidth/ViewHeight; a user's pan or zoom is MoveCamera/AnimateCamera.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;
		public const int MapTypeTerrain = 3;

		public class CameraChangeEventArgs : EventArgs
		{
			public CameraChangeEventArgs(CameraPosition position) { Position = position; }
			public CameraPosition Position { get; private set; }
		}

		public class MarkerClickEventArgs : EventArgs
		{
			public MarkerClickEventArgs(Marker marker) { Marker = marker; }
			public Marker Marker { get; private set; }
		}

		public class InfoWindowClickEventArgs : EventArgs
		{
			public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
			public Marker Marker { get; private set; }
		}

		readonly List<Marker> markers = new List<Marker>();
		int nextMarker;

		internal GoogleMap() { CameraPosition = new CameraPosition(new LatLng(0, 0), 2); }

		public event EventHandler<CameraChangeEventArgs> CameraChange;
		public event EventHandler<MarkerClickEventArgs> MarkerClick;
		public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

		public CameraPosition CameraPosition { get; private set; }
		/// <summary>
		/// Only a flag here; Google's shows the my-location layer and throws a SecurityException
		/// without location permission.
		/// </summary>
		public bool MyLocationEnabled { get; set; }
		public Projection Projection { get { return new Projection(this); } }

		/// <summary>Device: the size of the map on the screen, in dp.</summary>
		public int ViewWidth { get; set; } = 411;
		public int ViewHeight { get; set; } = 683;
		/// <summary>Device: the markers on the map, in the order they were added.</summary>
		public IReadOnlyList<Marker> Markers { get { return markers; } }
		/// <summary>Device: the marker whose info window is open, or null.</summary>
		public Marker InfoWindowMarker { get; internal set; }

		public void MoveCamera(CameraUpdate update)
		{
			var zoom = Math.Max(2f, Math.Min(21f, update.Zoom ?? CameraPosition.Zoom));
			CameraPosition = new CameraPosition(update.Target ?? CameraPosition.Target, zoom);
			var position = CameraPosition;
			AndroidHost.Phone.Post(() => { var h = CameraChange; if (h != null) h(this, new CameraChangeEventArgs(position)); });
		}

		/// <summary>
		/// Jumps at once, as MoveCamera does, while Google's animates the camera over time.
		/// </summary>
		public void AnimateCamera(CameraUpdate update) { MoveCamera(update); }

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker(this, "m" + nextMarker++, options);
			markers.Add(marker);
			return marker;
		}

		internal void Remove(Marker marker)
		{
			markers.Remove(marker);
			if (InfoWindowMarker == marker) InfoWindowMarker = null;
		}

		public void Clear()
		{
			markers.Clear();
			InfoWindowMarker = null;
		}

		/// <summary>Device: the user taps a marker (without listeners its info window opens).</summary>
		public void ClickMarker(Marker marker)
		{
			var h = MarkerClick;
			if (h != null) h(this, new MarkerClickEventArgs(marker)); else marker.ShowInfoWindow();
		}

		/// <summary>Device: the user taps the open info window of a marker.</summary>
		public void ClickInfoWindow(Marker marker)
		{
			var h = InfoWindowClick;
			if (h != null) h(this, new InfoWindowClickEventArgs(marker));
		}
	}

	public class Projection : Java.Lang.Object
	{
		readonly GoogleMap map;

		internal Projection(GoogleMap map) { this.map = map; }

		/// <summary>What the view shows: Web Mercator, a world 256 dp wide at zoom 0.</summary>
		public VisibleRegion VisibleRegion
		{
			get {
				var camera = map.CameraPosition;
				double world = 256 * Math.Pow(2, camera.Zoom);
				double x = (camera.Target.Longitude + 180) / 360 * world;
				double lat = camera.Target.Latitude * Math.PI / 180;
				double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * world;
				Func<double, double> latAt = py => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * Math.Max(0, Math.Min(world, py)) / world))) * 180 / Math.PI;
				Func<double, double> lngAt = px => ((px / world * 360 - 180) % 360 + 540) % 360 - 180;
				bool wholeWidth = map.ViewWidth >= world;
				var sw = new LatLng(latAt(y + map.ViewHeight / 2.0), wholeWidth ? -180 : lngAt(x - map.ViewWidth / 2.0));
				var ne = new LatLng(latAt(y - map.ViewHeight / 2.0), wholeWidth ? 180 : lngAt(x + map.ViewWidth / 2.0));
				// Only the bounds here; Google's VisibleRegion also gives the corner points
				// nearLeft, nearRight, farLeft and farRight.
				return new VisibleRegion(new LatLngBounds(sw, ne));
			}
		}
	}

	public class CameraUpdate : Java.Lang.Object
	{
		internal LatLng Target;
		internal float? Zoom;
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) { return new CameraUpdate { Target = latLng, Zoom = zoom }; }
		public static CameraUpdate NewLatLng(LatLng latLng) { return new CameraUpdate { Target = latLng }; }
		public static CameraUpdate ZoomTo(float zoom) { return new CameraUpdate { Zoom = zoom }; }
	}

	public class GoogleMapOptions : Java.Lang.Object
	{
		/// <summary>
		/// All three options ignore their argument and return the same object, while Google's set
		/// the map type, zoom controls and compass.
		/// </summary>
		public GoogleMapOptions InvokeMapType(int mapType) { return this; }
		public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { return this; }
		public GoogleMapOptions InvokeCompassEnabled(bool enabled) { return this; }
	}

	public class MapFragment : Android.App.Fragment
	{
		readonly GoogleMap map = new GoogleMap();

		/// <summary>
		/// The options are ignored, unlike Google's, which applies them to the new map.
		/// </summary>
		public static MapFragment NewInstance(GoogleMapOptions options) { return new MapFragment(); }

		public void GetMapAsync(IOnMapReadyCallback callback) { AndroidHost.Phone.Post(() => callback.OnMapReady(map)); }
	}

	public class MapView : Android.Views.View
	{
		public MapView(Context context) : base(context) { Map = new GoogleMap(); }

		/// <summary>Device: the map this view shows.</summary>
		public GoogleMap Map { get; private set; }

		public void GetMapAsync(IOnMapReadyCallback callback) { AndroidHost.Phone.Post(() => callback.OnMapReady(Map)); }
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public override string ToString() { return "lat/lng: (" + Latitude + "," + Longitude + ")"; }
	}

	public class LatLngBounds : Java.Lang.Object
	{
		public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
		public LatLng Southwest { get; private set; }
		public LatLng Northeast { get; private set; }
	}

	public class VisibleRegion : Java.Lang.Object
	{
		public VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
		public LatLngBounds LatLngBounds { get; private set; }
	}

	public class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
		public LatLng Target { get; private set; }
		public float Zoom { get; private set; }
	}

	public class BitmapDescriptor : Java.Lang.Object
	{
		internal Android.Graphics.Bitmap Bitmap;
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) { return new BitmapDescriptor { Bitmap = image }; }
	}

	public class MarkerOptions : Java.Lang.Object
	{
		internal LatLng Position;
		internal string Title;
		internal BitmapDescriptor Icon;

		public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		/// <summary>
		/// Ignores u and v; Google's sets the point of the icon that sits on the position.
		/// </summary>
		public MarkerOptions Anchor(float u, float v) { return this; }
		public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
	}

	public class Marker : Java.Lang.Object
	{
		readonly Android.Gms.Maps.GoogleMap map;

		internal Marker(Android.Gms.Maps.GoogleMap map, string id, MarkerOptions options)
		{
			this.map = map;
			Id = id;
			Position = options.Position;
			Title = options.Title;
		}

		public string Id { get; private set; }
		public LatLng Position { get; private set; }
		public string Title { get; private set; }

		public void ShowInfoWindow() { map.InfoWindowMarker = this; }
		public void Remove() { map.Remove(this); }
	}
}
