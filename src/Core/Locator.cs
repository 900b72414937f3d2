/*
 * Connects the shared cross-platform geolocator to the listening state kept by LocatorBase. The
 * constructor sets the requested accuracy and subscribes to the geolocator's error and position
 * events. The start and stop overrides call base first, so the listening flag is updated, and then
 * start or stop the geolocator. When geolocation is reported as not enabled, a single position
 * request with a 20-second timeout is made instead, and continuous listening starts only after it
 * succeeds. Every accepted fix goes to ReceivedNewDevicePosition, and every failure goes to
 * FailedToAcquireLocation.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Flurry.Analytics.Portable;
using Flurry.Analytics;
using zalraRen.forms;

namespace zalraRen.Core
{
	public class Locator : LocatorBase
	{
		public Locator()
		{
			var locator = CrossGeolocator.Current;
			// DesiredAccuracy is the geolocator's requested accuracy in metres.
			locator.DesiredAccuracy = 10;
			// CrossGeolocator.Current is a shared instance, so each Locator that is constructed
			// adds its own pair of handlers to it.
			locator.PositionError += OnListeningError;
			locator.PositionChanged += OnPositionChanged;
		}

		protected override void StartListeningToLocation()
		{
			// Base sets listeningToDeviceLocation before the geolocator starts, which keeps
			// OnAppResume from starting it a second time.
			base.StartListeningToLocation();
			var locator = CrossGeolocator.Current;
			// On Android 6.0.1 we need to explicitly request the current position
			// in case zalraRen doesn't have a list of last known locations
			if (!locator.IsGeolocationEnabled)
			{
				// The returned task is not awaited, so this method returns at once and the outcome
				// arrives later through ReceivedNewDevicePosition or FailedToAcquireLocation.
				GetLocationAsync();
			}
			else if (!locator.IsListening)
			{
				var positionInterval = TimeSpan.FromMilliseconds(500);
				// Updates arrive at most every 500 ms and after at least 3 metres of movement,
				// with heading not requested.
				locator.StartListeningAsync(positionInterval, 3, false);
			}
		}

		protected async Task GetLocationAsync()
		{
			var locator = CrossGeolocator.Current;
			var positionTask = locator.GetPositionAsync(TimeSpan.FromMilliseconds(20000));
			try
			{
				// Awaiting a faulted or cancelled task rethrows. Swallowing the exception here
				// lets the task's status choose the branch below.
				await positionTask;
			}
			catch (Exception)
			{
				// The failure is inspected on the task below
			}
			if (positionTask.IsFaulted)
			{
				// Task.Exception is an AggregateException, so the real error is its
				// InnerException. A GeolocationException logs its Error code; any other exception
				// logs its message.
				var error = positionTask.Exception.InnerException as GeolocationException;
				Console.WriteLine("Error getting location: " + (error != null ? error.Error.ToString() : positionTask.Exception.InnerException.Message));
				this.FailedToAcquireLocation();
			}
			else if (positionTask.IsCanceled)
			{
				Console.WriteLine("Location Canceled");
				this.FailedToAcquireLocation();
			}
			else
			{
				var position = positionTask.Result;
				// If we got a current location, then start listening
				if (!locator.IsListening)
				{
					var positionInterval = TimeSpan.FromMilliseconds(500);
					locator.StartListeningAsync(positionInterval, 3, false);
				}
				this.ReceivedNewDevicePosition(position.Latitude, position.Longitude, position.Altitude, position.Accuracy, position.AltitudeAccuracy);
				Console.WriteLine(position.Timestamp.ToString("G"));
				Console.WriteLine("La: " + position.Latitude.ToString("N4"));
				Console.WriteLine("Lo: " + position.Longitude.ToString("N4"));
			}
		}

		protected override void StopListeningToLocation()
		{
			base.StopListeningToLocation();
			var locator = CrossGeolocator.Current;
			// Stopping is only requested while the geolocator reports that it is listening.
			if (locator.IsListening)
			{
				locator.StopListeningAsync();
			}
		}

		private void OnListeningError(object sender, PositionErrorEventArgs e)
		{
			Console.WriteLine(e.Error.ToString());
			// Clearing the listening flag through the base class lets OnAppResume start listening
			// again later.
			this.FailedToAcquireLocation();
		}

		private void OnPositionChanged(object sender, PositionEventArgs e)
		{
			// A fix is dropped only when both coordinates are within their thresholds of zero:
			// 1e-5 for latitude and 1e-6 for longitude. So (0, 0) is ignored, but (0, 0.00001) is
			// kept because 0.00001 > 0.000001.
			if (Math.Abs(e.Position.Latitude) > 0.00001 || Math.Abs(e.Position.Longitude) > 0.000001)
			{
				this.ReceivedNewDevicePosition(e.Position.Latitude, e.Position.Longitude, e.Position.Altitude, e.Position.Accuracy, e.Position.AltitudeAccuracy);
				// Analytics receives the same fix, narrowed to float, after the base class has
				// stored it.
				AnalyticsApi.SetLocation((float)e.Position.Latitude, (float)e.Position.Longitude, (float)e.Position.Accuracy);
			}
			else
			{
				Console.WriteLine("Locator:OnPositionChanged - ignoring location of (0,0)");
			}
		}
	}
}
