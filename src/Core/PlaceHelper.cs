/*
 * Serves one lazily created instance that merges server places and local places found inside a
 * latitude/longitude box. The radius query turns a centre and radius into a square box, then
 * orders the results by distance from the current location.
 */
using System.Collections.Generic;
using Flurry.Analytics.Portable;
using Flurry.Analytics;
using System.Linq;

namespace zalraRen.Core
{
	public class PlaceHelper
	{
		protected static PlaceHelper _instance;

		public static PlaceHelper thePlaceHelper
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PlaceHelper ();
				}
				return _instance;
			}
		}

		public PlaceHelper()
		{

		}

		public List<IPlace> GetPlacesInBounds(double minLat, double minLng, double maxLat, double maxLng, PlaceFilter filter = null, bool errorOnMaxCount =  false)
		{
			// Server results are capped at 1024 and local results at 128. Server places come first
			// in the merged list.
			var places = Place.GetPlacesInBounds(minLat, minLng, maxLat, maxLng, 1024, filter, errorOnMaxCount);
			var localPlaces = LocalPlace.GetLocalPlacesInBounds(minLat, minLng, maxLat, maxLng, 128, filter);
			var allPlaces = new List<IPlace>(places);
			allPlaces.AddRange(localPlaces);
			return allPlaces;
		}

		public List<IPlace> GetPlacesInRadius(double lat, double lng, double radius, PlaceFilter filter = null, bool errorOnMaxCount = false)
		{
			var lat1 = 0.0;
			var lng1 = 0.0;
			var lat2 = 0.0;
			var lng2 = 0.0;

			var scaleFactor = 110.567;
			// Treats radius as kilometres at about 110.567 km per degree, and applies the same
			// degree offset to longitude. For example, radius 5 gives a range of 5 / 110.567 ≈
			// 0.0452 degrees on each side.
			var range = radius/scaleFactor;
			lat1 = lat - range;
			lng1 = lng - range;
			lat2 = lat + range;
			lng2 = lng + range;
			var placesInBounds = this.GetPlacesInBounds(lat1, lng1, lat2, lng2, filter, errorOnMaxCount);
			// Sorted by distance from the device's current location, not from (lat, lng).
			var places = placesInBounds.OrderBy(p => p.DistanceFromCurrentLocation).ToList();
			return places;
		}
	}
}
