using System;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Flurry.Analytics.Portable;
using Flurry.Analytics;
using zalraRen.forms;

namespace zalraRen.Core
{
	/// <summary>
	/// Holds two locations: autoLocation from the device and manualLocation set by the user.
	/// AutoUpdateLocation picks which one Location reports. The GPS runs only while at least one
	/// LocationChanged handler is attached.
	/// </summary>
	public class LocatorBase : Java.Lang.Object, ILocator
	{
		// Autoupdate from GPS
		protected bool autoUpdateLocation;

		// Current locations
		protected bool listeningToDeviceLocation;
		protected Location manualLocation;
		protected Location autoLocation;

		/// <summary>
		/// Returns the live object; the public getters hand out copies so callers cannot change the
		/// stored state.
		/// </summary>
		protected Location location
		{
			get
			{
				return this.autoUpdateLocation ? this.autoLocation : this.manualLocation;
			}
		}

		/** Public accessors */

		public Location Location
		{
			get
			{
				return new Location(this.location);
			}
		}

		/// <summary>
		/// Always describes the GPS fix, even while a manual location is in use.
		/// </summary>
		public string LocationAccuracyString
		{
			get
			{
				return this.autoLocation.LocationAccuracyString;
			}
		}

		public Color LocationAccuracyColor
		{
			get
			{
				return this.autoLocation.LocationAccuracyColor;
			}
		}

		public bool AutoUpdateLocation
		{
			get
			{
				return this.autoUpdateLocation;
			}
			set
			{
				this.autoUpdateLocation = value;
				// Autoupdating turned off: manual location should be equal to the last autolocation we had
				if (!this.autoUpdateLocation)
				{
					// Copies the values rather than sharing the reference, so later GPS updates
					// don't move the manual location.
					this.manualLocation.SetFromLocation(this.autoLocation);
				}
				// Location has changed
				this.RaiseLocationChanged();
			}
		}

		// This is the last/current GPS location, no matter if auto-update is on or off
		public Location GPSLocation
		{
			get
			{
				return new Location(this.autoLocation);
			}
		}

		// Returns true if we have a reasonably accurate GPS lock on the device location
		public bool GPSLockAcquired
		{
			get
			{
				bool acquired = true;
				// With auto-update off this always reports a lock, whatever the age or accuracy of
				// the fix.
				if (this.AutoUpdateLocation)
				{
					// Over 5 minutes since we last got a location, it's not a lock
					if (this.autoLocation.SecondsSinceGPSTimestamp > 300)
					{
						acquired = false;
					}
					// GPS location isn't accurate enough, it doesn't count as a lock
					else if (this.autoLocation.VerticalAccuracy > 100 || this.autoLocation.HorizontalAccuracy > 50)
					{
						acquired = false;
					}
				}
				return acquired;
			}
		}

		// It is assumed that the argument is NOT a reference to actual Location object - it must be a copy.
		public void SetManualLocation(ILocation location)
		{
			// Copies the values, but raises no LocationChanged event.
			this.manualLocation.SetFromLocation(location);
		}

		/** Location change events */

		protected event EventHandler<ILocator> locationChanged;

		public event EventHandler<ILocator> LocationChanged
		{
			add
			{
				// This is the first listener - turn on GPS
				if (this.locationChanged == null)
				{
					// Must run before the handler is added, because the null check is what marks
					// this as the first listener.
					this.StartListeningToLocation();
				}
				this.locationChanged += value;
				System.Console.WriteLine("Adding " + value + " as LocationChanged listener");
			}
			remove
			{
				System.Console.WriteLine("Removing " + value + " as LocationChanged listener");
				this.locationChanged -= value;
				// No more listeners - turn off GPS
				if (this.locationChanged == null)
				{
					this.StopListeningToLocation();
				}
			}
		}

		public bool HasLocationListeners
		{
			get
			{
				return this.locationChanged != null;
			}
		}

		protected bool ListeningToLocation
		{
			get
			{
				return this.listeningToDeviceLocation;
			}
		}

		/** Constructor */

		public LocatorBase()
		{
			// These handlers are never removed, so the app object keeps every LocatorBase alive.
			App.theApp.AppResume += (sender, e) => { this.OnAppResume(); };
			App.theApp.AppSleep += (sender, e) => { this.OnAppSleep(); };
			this.autoUpdateLocation = true;
			var preferences = DevicePreferences.thePreferences;
			// Both locations start from the last persisted fix, so there is a position before the
			// first GPS reading arrives.
			var latestDeviceLocation = new Location(preferences.Latitude, preferences.Longitude);
			this.manualLocation = new Location(latestDeviceLocation);
			this.autoLocation = new Location(latestDeviceLocation);
		}


		/** Actions subclasses should override */

		protected virtual void StartListeningToLocation()
		{
			System.Console.WriteLine("Locator: StartListeningToLocation");
			this.listeningToDeviceLocation = true;
		}

		protected virtual void StopListeningToLocation()
		{
			System.Console.WriteLine("Locator: StopListeningToLocation");
			this.listeningToDeviceLocation = false;
		}

		protected virtual void FailedToAcquireLocation()
		{
			System.Console.WriteLine("Locator: Failed to acquire location");
			this.listeningToDeviceLocation = false;
		}


		/** Actions that subclasses should call when the GPS location or state has changed */

		protected void ReceivedNewDevicePosition(double lat, double lng, double alt, double hAcc, double vAcc)
		{
			this.autoLocation.Latitude = lat;
			this.autoLocation.Longitude = lng;
			this.autoLocation.Altitude = alt;
			this.autoLocation.VerticalAccuracy = vAcc;
			this.autoLocation.HorizontalAccuracy = hAcc;
			// Uses the device clock at arrival, not the fix's own timestamp; GPSLockAcquired ages
			// against this.
			this.autoLocation.GPSTimestamp = DateTime.Now;
			System.Console.WriteLine("Position Updated:\n" + this.autoLocation.LocationString() + "\n" + this.autoLocation.LocationAccuracyString);
			// Persisted so the next launch starts from this fix.
			DevicePreferences.thePreferences.Latitude = this.autoLocation.Latitude;
			DevicePreferences.thePreferences.Longitude = this.autoLocation.Longitude;
			// While a manual location is in use, GPS fixes are stored silently without notifying
			// listeners.
			if (this.autoUpdateLocation)
			{
				this.RaiseLocationChanged();
			}
		}

		protected void RaiseLocationChanged()
		{
			if (this.locationChanged != null)
			{
				this.locationChanged(this, this);
			}
		}

		/** Application state events */
		public virtual void OnAppSleep()
		{
			System.Console.WriteLine("zalraRen:OnAppSleep");
			this.StopListeningToLocation();
		}

		public virtual void OnAppResume()
		{
			System.Console.WriteLine("zalraRen:OnAppResume");
			// Restart location service if there's anyone listening
			if (this.locationChanged != null && !this.listeningToDeviceLocation)
			{
				this.StartListeningToLocation();
			}
		}
	}
}
