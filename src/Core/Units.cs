/*
 * Formats coordinates and distances for display according to the device preferences.
 * GpsUnits.LocationString reads the chosen GPS format and builds a string from hemisphere letters
 * and rounded degrees, minutes or seconds. Units converts kilometres or metres into miles or feet
 * when the English setting is active and picks the unit label. DistanceString switches to a
 * smaller unit below a quarter of the larger one.
 */
using System;
using System.Collections.Generic;

namespace zalraRen.Core
{
	public class GpsUnits
	{
		public const string NUMBER_FORMAT = "N5";

		public static List<string> GetDisplayOptions ()
		{
			// Each label describes one of the four formats that LocationString handles.
			return new List<string> {
				"Simple",
				"H dd.ddd°",
				"H dd° mm.mmm'",
				"H dd° mm' ss.ss\""
			};
		}

		public static string GetLatitudeHemisphere (ILocation location)
		{
			// Zero latitude counts as north, and zero longitude counts as east.
			return location.Latitude < 0 ? "S" : "N";
		}

		public static string GetLongitudeHemisphere (ILocation location)
		{
			return location.Longitude < 0 ? "W" : "E";
		}

		public static string LocationString (ILocation location)
		{
			// Stays null if the preference matches none of the four cases.
			string output = null;
			string latHemisphere = GetLatitudeHemisphere (location);
			string longHemisphere = GetLongitudeHemisphere (location);

			GPSUnitsType gpsUnits = DevicePreferences.thePreferences.GpsUnits;
			switch (gpsUnits) {
			case GPSUnitsType.Simple:
				// Keeps the sign, so southern and western values show as negative numbers.
				output = ILocationExtensions.ToGPSString (location.Latitude, NUMBER_FORMAT) + ", " + ILocationExtensions.ToGPSString (location.Longitude, NUMBER_FORMAT);
				break;
			case GPSUnitsType.Hemisphere_D:
				// The hemisphere letter replaces the sign, so the value is taken as absolute and
				// rounded to five places.
				double lat = Math.Round (Math.Abs (location.Latitude), 5);
				double lon = Math.Round (Math.Abs (location.Longitude), 5);
				output = latHemisphere + " " + ILocationExtensions.ToGPSString (lat, NUMBER_FORMAT) + ", " + longHemisphere + " " + ILocationExtensions.ToGPSString (lon, NUMBER_FORMAT);
				break;
			case GPSUnitsType.Hemisphere_D_M: //mm.mmm
				double absoluteLat = Math.Round (Math.Abs (location.Latitude), 5);
				double absoluteLon = Math.Round (Math.Abs (location.Longitude), 5);
				double latDegrees = Math.Floor (absoluteLat);
				double lonDegrees = Math.Floor (absoluteLon);
				// Example: 12.34567 gives 12 degrees and 0.34567 × 60 = 20.7402, which rounds to
				// 20.740 minutes.
				double latMinutes = Math.Round (60 * (absoluteLat - latDegrees), 3);
				double lonMinutes = Math.Round (60 * (absoluteLon - lonDegrees), 3);
				output = latHemisphere + " " + ILocationExtensions.ToGPSString (latDegrees, "N0") + "°" + ILocationExtensions.ToGPSString (latMinutes, "N3") + "', " + longHemisphere + " " + ILocationExtensions.ToGPSString (lonDegrees, "N0") + "°" + ILocationExtensions.ToGPSString (lonMinutes, "N3") + "'";
				break;
			case GPSUnitsType.Hemisphere_D_M_S: // mm ss.ss
				double absoluteLat2 = Math.Round (Math.Abs (location.Latitude), 5);
				double absoluteLon2 = Math.Round (Math.Abs (location.Longitude), 5);
				double latDegrees2 = Math.Floor (absoluteLat2);
				double lonDegrees2 = Math.Floor (absoluteLon2);
				double latMinutes2 = Math.Round (60 * (absoluteLat2 - latDegrees2), 3);
				double lonMinutes2 = Math.Round (60 * (absoluteLon2 - lonDegrees2), 3);
				double latMinutesWhole = Math.Floor (latMinutes2);
				double lonMinutesWhole = Math.Floor (lonMinutes2);
				// Seconds come from the already rounded minutes: 20.740 minutes gives 20 whole
				// minutes and 0.740 × 60 = 44.40 seconds.
				double latSeconds = 60 * (latMinutes2 - latMinutesWhole);
				double lonSeconds = 60 * (lonMinutes2 - lonMinutesWhole);
				output = latHemisphere + " " + ILocationExtensions.ToGPSString (latDegrees2, "N0") + "°" + ILocationExtensions.ToGPSString (latMinutesWhole, "N0") + "'" + ILocationExtensions.ToGPSString (latSeconds, "N2") + "\", " +
				longHemisphere + " " + ILocationExtensions.ToGPSString (lonDegrees2, "N0") + "°" + ILocationExtensions.ToGPSString (lonMinutesWhole, "N0") + "'" + ILocationExtensions.ToGPSString (lonSeconds, "N2") + "\"";
				break;
			}
			return output;
		}

	}

	public class Units
	{

		public static double ConvertDistance (double kilometers)
		{
			double output = kilometers;
			if (DevicePreferences.thePreferences.Units == UnitsType.English) {
				// Uses 0.621371 miles per kilometre.
				output = kilometers * 0.621371;
			}
			return output;
		}

		public static double ConvertDistanceLocalToMeters (double meters)
		{
			double output = meters;
			if (DevicePreferences.thePreferences.Units == UnitsType.English) {
				// Takes a value in the local unit and returns metres. With English units it
				// divides feet by 3.28084, so 328.084 ft becomes 100 m; with Metric units the
				// value passes through.
				output = meters / 3.28084;
			}
			return output;
		}


		public static double ConvertDistanceMeters (double meters)
		{
			double output = meters;
			if (DevicePreferences.thePreferences.Units == UnitsType.English) {
				// Uses 3.28084 feet per metre.
				output = meters * 3.28084;
			}
			return output;
		}


		public static string DistanceStringMeters (double meters)
		{
			// Stays empty if the Units preference is neither English nor Metric.
			string output = "";
			double m = ConvertDistanceMeters (meters);

			switch (DevicePreferences.thePreferences.Units) {
			case UnitsType.English:
				output = m.ToString ("N0") + " ft";
				break;
			case UnitsType.Metric:
				output = m.ToString ("N0") + " m";
				break;
			}

			return output;
		}

		public static string DistanceString (double kilometers)
		{
			string output = "";
			double km = ConvertDistance (kilometers);

			switch (DevicePreferences.thePreferences.Units) {
			case UnitsType.English:
				// km already holds miles here; below a quarter mile it shows feet, so 0.2 mi ×
				// 5280 = 1,056 ft.
				if (km < .25) {
					output = (km * 5280).ToString ("N0") + " ft";
				} else {
					output = km.ToString ("N1") + " mi";
				}
				break;
			case UnitsType.Metric:
				if (km < 0.25) { // < 1/4 k? if so, use meters
					// Example: 0.12 km shows as 120 m, while 0.25 km or more shows one decimal,
					// such as 1.5 km.
					output = (km * 1000).ToString ("N0") + " m";
				} else {
					output = km.ToString ("N1") + " km";
				}
				break;
			}

			return output;
		}
	}
}
