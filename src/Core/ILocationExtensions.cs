/*
 * Formats and classifies geolocation values: number text with fixed separators for coordinates, an
 * absolute coordinate split into degrees, minutes and seconds, display strings built by GpsUnits
 * and Units, and a coarse rating from horizontal accuracy.
 */
using System;
using System.Globalization;
using Plugin.Geolocator.Abstractions;
using static System.Math;

namespace zalraRen.Core
{
    public static class ILocationExtensions
    {
        public static NumberFormatInfo _numberFormatInfo;
        /// <summary>
        /// Fixes the decimal separator to a dot and the group separator to a comma whatever the
        /// device culture, so coordinates in URLs and text come out the same everywhere. It is
        /// created on first use and then reused.
        /// </summary>
        public static NumberFormatInfo GPSNumberFormatInfo 
        {
            get {
                if (_numberFormatInfo == null) 
                {
                    _numberFormatInfo = new NumberFormatInfo();
                    _numberFormatInfo.NumberDecimalSeparator = ".";
                    _numberFormatInfo.NumberGroupSeparator = ",";
                }

                return _numberFormatInfo;
            }
        }

        public static string ToGPSString(this double number, string format) 
        {
            return number.ToString(format, GPSNumberFormatInfo);
        }

        /// <summary>
        /// Copies only these five values from val onto l.
        /// </summary>
        public static void SetFromLocation(this ILocation l, ILocation val) {
            l.Latitude = val.Latitude;
            l.Longitude = val.Longitude;
            l.Altitude = val.Altitude;
            l.VerticalAccuracy = val.VerticalAccuracy;
            l.HorizontalAccuracy = val.HorizontalAccuracy;
        }

        /// <summary>
        /// Drops the sign, so the hemisphere has to come from the original value, and rounds to
        /// five decimals.
        /// </summary>
        public static double LatitudeDegrees(this ILocation l)
        {
            return Round(Abs(l.Latitude), 5);
        }

        public static double LongitudeDegrees(this ILocation l)
        {
            return Round(Abs(l.Longitude), 5);
        }

        /// <summary>
        /// Example: latitude 19.4326 gives degrees 19.4326, minutes 60 × 0.4326 = 25.956 and
        /// seconds 60 × 0.956 = 57.36. Seconds are built from the already rounded minutes.
        /// </summary>
        public static double LatitudeMinutes(this ILocation l)
        {
            var degrees = LatitudeDegrees(l);
            return Round(60.0 * (degrees - Floor(degrees)), 3);
        }

        public static double LongitudeMinutes(this ILocation l)
        {
            var degrees = LongitudeDegrees(l);
            return Round(60.0 * (degrees - Floor(degrees)), 3);
        }

        public static double LatitudeSeconds(this ILocation l)
        {
            var minutes = LatitudeMinutes(l);
            return Round(60.0 * (minutes - Floor(minutes)), 2);
        }

        public static double LongitudeSeconds(this ILocation l)
        {
            var minutes = LongitudeMinutes(l);
            return Round(60.0 * (minutes - Floor(minutes)), 2);
        }

        public static string LatLngString(this ILocation l)
        {
            return GpsUnits.LocationString(l);
        }

        public static string AltitudeString(this ILocation l)
        {
            return Units.DistanceStringMeters(l.Altitude);
        }
        public static string LocationString(this ILocation l) {
            return GpsUnits.LocationString(l) + " (" + Units.DistanceStringMeters(l.Altitude) + ")";
        }

        public static string LocationAccuracyString(this ILocation l) {
            return "Accuracy: " + Units.DistanceStringMeters(l.HorizontalAccuracy) + " / " + Units.DistanceStringMeters(l.VerticalAccuracy);
        }

        /// <summary>
        /// Above 0 and under 10 is GOOD, otherwise under 70 is AVERAGE, else POOR. A value of 0 or
        /// below fails the first test but passes the second, so it rates AVERAGE; 10 rates AVERAGE
        /// and 70 rates POOR.
        /// </summary>
        public static LocationAccuracy Accuracy(this ILocation l) 
        {
            LocationAccuracy accuracy = LocationAccuracy.POOR;
            if (l.HorizontalAccuracy > 0 && l.HorizontalAccuracy < 10) {
                accuracy = LocationAccuracy.GOOD;
            } else if (l.HorizontalAccuracy < 70) {
                accuracy = LocationAccuracy.AVERAGE;
            }
            return accuracy;
        }
    }
}
