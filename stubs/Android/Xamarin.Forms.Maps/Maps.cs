// Stand-in for Xamarin.Forms.Maps (Map, MapSpan, Position, Distance), its Android renderer
// (Xamarin.Forms.Maps.Android.MapRenderer, whose control is a Google Play services MapView) and
// Xamarin.FormsMaps.Init.
using System;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps
{
	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
			// Longitude is kept as given; the real Position also limits it to -180 through 180.
			Longitude = longitude;
		}

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
	}

	public struct Distance
	{
		public Distance(double meters) { Meters = meters; }
		public double Meters { get; private set; }
		public static Distance FromMiles(double miles) { return new Distance(miles * 1609.344); }
	}

	public sealed class MapSpan
	{
		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = latitudeDegrees;
			LongitudeDegrees = longitudeDegrees;
		}

		public Position Center { get; private set; }
		public double LatitudeDegrees { get; private set; }
		public double LongitudeDegrees { get; private set; }

		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			double latitudeDegrees = 2 * radius.Meters / 111320;
			return new MapSpan(center, latitudeDegrees, latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180));
		}
	}

	public class Map : View
	{
		public Map(MapSpan region) { LastMoveToRegion = region; }

		public bool IsShowingUser { get; set; }
		public MapSpan LastMoveToRegion { get; private set; }
	}
}

namespace Xamarin.Forms.Maps.Android
{
	public class MapRenderer : ViewRenderer<Map, global::Android.Gms.Maps.MapView>
	{
		public MapRenderer() { }

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			base.OnElementChanged(e);
			if (Control == null && e.NewElement != null) SetNativeControl(new global::Android.Gms.Maps.MapView(Context));
		}
	}
}

namespace Xamarin
{
	public static class FormsMaps
	{
		/// <summary>
		/// Does nothing here; the real Init sets up the Google maps library for the activity.
		/// </summary>
		public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
	}
}
