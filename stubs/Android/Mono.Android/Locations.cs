// Stand-in for Mono.Android's Android.Locations: a LocationManager with one provider, "gps", whose
// fixes the device's user gives through AndroidHost.Gps.Fix.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Locations
{
	public enum Accuracy
	{
		Fine = 1,
		Coarse = 2,
	}

	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2,
	}

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }
		public string Provider { get; private set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public float Accuracy { get; set; }
		public long Time { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		internal static readonly LocationManager Instance = new LocationManager();
		internal readonly List<ILocationListener> Listeners = new List<ILocationListener>();

		/// <summary>The providers meeting the criteria: this phone has GPS, always on.</summary>
		public IList<string> GetProviders(Criteria criteria, bool enabledOnly) { return new List<string> { GpsProvider }; }

		/// <summary>
		/// minTime and minDistance are ignored and no location permission is checked in this stub,
		/// so every fix reaches every listener, unlike Android, which spaces updates by those
		/// values and throws SecurityException without the permission.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			if (provider != GpsProvider) throw new ArgumentException("provider doesn't exist: " + provider);
			lock (Listeners) if (!Listeners.Contains(listener)) Listeners.Add(listener);
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (Listeners) Listeners.Remove(listener);
		}
	}
}

namespace AndroidHost
{
	using Android.Locations;

	public static class Gps
	{
		/// <summary>The user's GPS fix (degrees, metres): given to every registered listener on the main thread.</summary>
		public static void Fix(double latitude, double longitude, double altitude, float accuracy)
		{
			var location = new Location(LocationManager.GpsProvider) {
				Latitude = latitude, Longitude = longitude, Altitude = altitude, Accuracy = accuracy,
				Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
			};
			Phone.Post(() => {
				ILocationListener[] listeners;
				lock (LocationManager.Instance.Listeners) listeners = LocationManager.Instance.Listeners.ToArray();
				foreach (var listener in listeners) listener.OnLocationChanged(location);
			});
		}
	}
}
