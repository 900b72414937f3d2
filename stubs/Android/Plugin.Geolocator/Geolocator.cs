// Stand-in for Plugin.Geolocator (Android): CrossGeolocator.Current listens to the phone's "gps"
// provider (Android.Locations.LocationManager), whose fixes the device's user gives.
using System;
using System.Threading.Tasks;
using Android.Locations;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
	public enum GeolocationError { PositionUnavailable, Unauthorized }

	public class Position
	{
		public DateTimeOffset Timestamp { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double Accuracy { get; set; }
		public double AltitudeAccuracy { get; set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs(Position position) { Position = position; }
		public Position Position { get; private set; }
	}

	public class PositionErrorEventArgs : EventArgs
	{
		public PositionErrorEventArgs(GeolocationError error) { Error = error; }
		public GeolocationError Error { get; private set; }
	}

	public class GeolocationException : Exception
	{
		public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error) { Error = error; }
		public GeolocationError Error { get; private set; }
	}

	public interface IGeolocator
	{
		event EventHandler<PositionErrorEventArgs> PositionError;
		event EventHandler<PositionEventArgs> PositionChanged;
		double DesiredAccuracy { get; set; }
		bool IsGeolocationEnabled { get; }
		bool IsListening { get; }
		Task<Position> GetPositionAsync(TimeSpan? timeout = null);
		Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
		Task<bool> StopListeningAsync();
	}
}

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		public static IGeolocator Current { get; } = new GeolocatorImplementation();
	}

	public class GeolocatorImplementation : Java.Lang.Object, IGeolocator, ILocationListener
	{
		TaskCompletionSource<Position> next;

		/// <summary>
		/// Never raised in this stub, since the provider callbacks do nothing, unlike the plugin,
		/// which raises it while listening when the providers become unavailable.
		/// </summary>
		public event EventHandler<PositionErrorEventArgs> PositionError;
		public event EventHandler<PositionEventArgs> PositionChanged;

		/// <summary>
		/// Stored but never read in this stub, unlike the plugin, which uses it when getting a
		/// position.
		/// </summary>
		public double DesiredAccuracy { get; set; }
		/// <summary>
		/// Always true in this stub, unlike the plugin, which is true only while some location
		/// provider is enabled.
		/// </summary>
		public bool IsGeolocationEnabled { get { return true; } }
		public bool IsListening { get; private set; }

		static LocationManager Manager { get { return LocationManager.Instance; } }

		public async Task<Position> GetPositionAsync(TimeSpan? timeout = null)
		{
			next = new TaskCompletionSource<Position>();
			var wanted = next.Task;
			Manager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, this);
			var done = await Task.WhenAny(wanted, Task.Delay(timeout ?? TimeSpan.FromMilliseconds(-1)));
			if (!IsListening) Manager.RemoveUpdates(this);
			if (done != wanted) {
				throw new TaskCanceledException("Timeout getting the position");
			}
			return await wanted;
		}

		public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
		{
			IsListening = true;
			Manager.RequestLocationUpdates(LocationManager.GpsProvider, (long)minimumTime.TotalMilliseconds, (float)minimumDistance, this);
			return Task.FromResult(true);
		}

		public Task<bool> StopListeningAsync()
		{
			IsListening = false;
			Manager.RemoveUpdates(this);
			return Task.FromResult(true);
		}

		public void OnLocationChanged(Location location)
		{
			var position = new Position {
				Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time), Latitude = location.Latitude, Longitude = location.Longitude,
				Altitude = location.Altitude, Accuracy = location.Accuracy, AltitudeAccuracy = location.Accuracy,
			};
			if (next != null) next.TrySetResult(position);
			if (IsListening && PositionChanged != null) PositionChanged(this, new PositionEventArgs(position));
		}

		public void OnProviderDisabled(string provider) { }
		public void OnProviderEnabled(string provider) { }
		public void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras) { }
	}
}
