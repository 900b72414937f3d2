/*
 * Geographic helpers plus a simple ILocation value. Static methods compare positions with a fixed
 * tolerance, compute great-circle distance in kilometres and initial bearing in degrees, and map
 * that bearing to one of eight compass words. They also measure from the device's current
 * position, taken from ServiceLocator. Instances hold coordinates and a GPS timestamp and describe
 * accuracy as text and a colour.
 */
using System;

namespace zalraRen.Core
{
	public class Location : ILocation
	{
		public static bool LocationsEqual(ILocation loc1, ILocation loc2)
		{
			// All three axes, altitude included, must differ by less than 0.00001; for example,
			// latitudes 10.0 and 10.00002 count as different.
			double epsilon = 0.00001;
			double latDiff = Math.Abs(loc1.Latitude - loc2.Latitude);
			double lngDiff = Math.Abs(loc1.Longitude - loc2.Longitude);
			double altDiff = Math.Abs(loc1.Altitude - loc2.Altitude);
			
			return latDiff < epsilon && lngDiff < epsilon && altDiff < epsilon;
		}

		/// <summary>
		/// Converts value in degrees to radians.
		/// </summary>
		public static double ToRadians(double value) {
			return value * Math.PI / 180.0;
		}

		/// <summary> 
		/// Converts value in radians to degrees.
		/// </summary>
		public static double ToDegrees(double value) {
			return value * 180.0 / Math.PI;
		}

		public static double DistanceBetween(ILocation loc1, ILocation loc2)
		{
			// Algorithm from http://stackoverflow.com/questions/8754517/how-to-calculate-distance-among-2-geo-locations-in-c-sharp/12319955#12319955

			// Get the lat/lng
			double loc1Lat = loc1.Latitude;
			double loc1Lng = loc1.Longitude;
			double loc2Lat = loc2.Latitude;
			double loc2Lng = loc2.Longitude;

			// Calculate the difference between them
			double latDiff = ToRadians(loc2Lat - loc1Lat);
			double lngDiff = ToRadians(loc2Lng - loc1Lng);

			// Haversine formula on a 6371 km sphere, so the result is in kilometres and altitude
			// is ignored. For example, (0,0) to (0,1) gives a haversine of about 7.6e-5, an
			// angular distance of about 0.01745 rad and a distance of about 111.2 km.
			double haversine = Math.Sin(latDiff / 2) * Math.Sin(latDiff / 2) +
				Math.Cos(ToRadians(loc1Lat)) * Math.Cos(ToRadians(loc2Lat)) *
				Math.Sin(lngDiff / 2) * Math.Sin(lngDiff / 2);

			double angularDistance = 2 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1 - haversine));
			double distance = 6371 * angularDistance;
			return distance;
		}

		public static double DegreesBearingBetweenLocations(ILocation loc1, ILocation loc2)
		{
			// Initial bearing measured clockwise from north. Atan2 yields -180 to 180 degrees and
			// negatives get 360 added, so the result lies in [0, 360). For example, from (0,0) to
			// (0,10), y = sin 10° and x = 0, giving a bearing of 90.
			double lon = ToRadians(loc2.Longitude - loc1.Longitude);
			double y = Math.Sin(lon) * Math.Cos(ToRadians(loc2.Latitude));
			double x = Math.Cos(ToRadians(loc1.Latitude)) * Math.Sin(ToRadians(loc2.Latitude)) -
				Math.Sin(ToRadians(loc1.Latitude)) * Math.Cos(ToRadians(loc2.Latitude)) * Math.Cos(lon);
			double bearing = ToDegrees(Math.Atan2(y, x));
			if (bearing < 0)
			{
				bearing += 360;
			}
			else if (bearing >= 360)
			{
				bearing -= 360;
			}
			return bearing;
		}

		public static void TestBearingString()
		{
			// Prints the bearing and compass word for eight points 10 degrees around (0,0),
			// starting north and going clockwise.
			Location center = new Location(0, 0);
			
			double[] latDiffs = new double[] { 10, 10, 0, -10, -10, -10, 0, 10 };
			double[] lonDiffs = new double[] { 0, 10, 10, 10, 0, -10, -10, -10 };
			
			Location testLocation = new Location(10, 0);
			for (int i = 0; i < 8; i++)
			{
				testLocation.Latitude = center.Latitude + latDiffs[i];
				testLocation.Longitude = center.Longitude + lonDiffs[i];

				double bearing = DegreesBearingBetweenLocations(center, testLocation);
				string bearingString = BearingStringBetweenLocations(center, testLocation);
				Console.WriteLine("{0} => {1}", bearing.ToString("N1"), bearingString);
			}
		}

		public static string BearingStringBetweenLocations(ILocation loc1, ILocation loc2)
		{
			double bearing = DegreesBearingBetweenLocations(loc1, loc2);
			// Eight windows centred on multiples of 45, each reaching 22.5 either side. North's
			// window wraps: its low bound becomes 337.5 with a high bound of 22.5, so it matches
			// bearings >= 337.5 or <= 22.5. Windows are tried in order and the first match wins,
			// so a boundary such as 22.5 counts as North; for example, 100 falls in East's
			// 67.5–112.5.
			double variance = 22.5 * 2;
			double epsilon = variance / 2;
			
			// North => -22.5 to 22.5
			// NE => 22.5 to 67.5
			// East => 67.5 to 112.5
			// SouthEast => 112.5 to 157.5
			string[] directions = new string[] { "North", "North East", "East", "South East", "South", "South West", "West", "North West" };
			
			string ret = null;
			for (int i = 0; i < directions.Length; i++)
			{
				string dir = directions[i];
				
				// Our base bearing is 45* to the 'right' of where the last marker is, since 0 is straight North
				double center = variance * i;
				
				// Compute a lower and upper bearing for where this window represents.
				// Since North is always at 0, we have to specially check for when we're below 0 or past 360 and adjust accordingly
				double lowBound = center - epsilon;
				if (lowBound < 0)
				{
					lowBound += 360;
				}
				double hiBound = center + epsilon;
				if (hiBound > 360)
				{
					hiBound -= 360;
				}
				
				if (lowBound < hiBound)
				{
					// We're OK to just check if our bearing falls inbetween the bounds
					if (bearing >= lowBound && bearing <= hiBound)
					{
						ret = dir;
					}
				}
				else if (lowBound > center)
				{
					// We're the odd case straddling the north line
					if (bearing >= lowBound || bearing <= hiBound)
					{
						ret = dir;
					}
				}
				else if (bearing <= lowBound || bearing >= hiBound)
				{
					ret = dir;
				}
				
				if (ret != null)
				{
					break;
				}
			}
			return ret;
		}

		public static double DistanceFromCurrentLocation(ILocation loc)
		{
			// Measured from loc to the device's current location, in the kilometres
			// DistanceBetween returns.
			return DistanceBetween(loc, ServiceLocator.theLocator.Location);
		}

		public static string DistanceFromCurrentLocationString(ILocation loc)
		{
			return Units.DistanceString(DistanceFromCurrentLocation(loc));
		}

		public static string DistanceBetweenLocationsString(ILocation loc, ILocation loc2)
		{
			return Units.DistanceString(DistanceBetween(loc, loc2));
		}

		public static string BearingFromCurrentLocation(ILocation loc)
		{
			// The bearing is taken from the current location towards loc, giving loc's direction
			// as seen from the current position.
			return BearingStringBetweenLocations(ServiceLocator.theLocator.Location, loc);
		}

		/// Location implementation start
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double HorizontalAccuracy { get; set; }
		public double VerticalAccuracy { get; set; }
		public DateTime GPSTimestamp { get; set; }
		public double SecondsSinceGPSTimestamp {
			 get {
			 	return (DateTime.Now - GPSTimestamp).TotalSeconds;
			 }
		}
		/// Location implementation end

		public Location(ILocation l)
		{
			this.SetFromLocation(l);
		}

		public Location (double lat, double lng)
		{
			Latitude = lat;
			Longitude = lng;
			Altitude = -1.0;
			VerticalAccuracy = -1.0;
			HorizontalAccuracy = -1.0;
		}

		public Location(double lat, double lng, double alt)
		{
			Latitude = lat;
			Longitude = lng;
			Altitude = alt;
			VerticalAccuracy = -1.0;
			HorizontalAccuracy = -1.0;
		}

		public virtual string LocationAccuracyString {
			get {
				// Uses the largest unit the age strictly exceeds and rounds to a whole number. For
				// example, 7200 seconds gives "updated 2h ago", while exactly 60 stays "60s".
				double sec = SecondsSinceGPSTimestamp;
				string measure = "s";
				if (sec > (24 * 60 * 60)) {
					sec = sec / (24 * 60 * 60);
					measure = "d";
				} else if (sec > (60 * 60)) {
					sec = sec / (60 * 60);
					measure = "h";
				} else if (sec > 60) {
					sec = sec / 60;
					measure = "m";
				}
				return ILocationExtensions.LocationAccuracyString (this) + string.Format (", updated {0}{1} ago", sec.ToString("N0"), measure);
			}
		}

		public Xamarin.Forms.Color LocationAccuracyColor {
			get {
				Xamarin.Forms.Color color = Xamarin.Forms.Color.Black;
				// Accuracy levels other than the three below keep the default black.
				switch (this.Accuracy()) {
				case LocationAccuracy.GOOD:
					color = new Xamarin.Forms.Color (0.25, 0.6, 0.31, 1.0);
					break;
				case LocationAccuracy.AVERAGE:
					color = new Xamarin.Forms.Color (1.0, 0.5, 0.0, 1.0);
					break;
				case LocationAccuracy.POOR:
					color = Xamarin.Forms.Color.Red;
					break;
				}
				return color;
			}
		}
	}
}
