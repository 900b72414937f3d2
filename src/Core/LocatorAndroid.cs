/*
 * Feeds device positions from the Android LocationManager into LocatorBase, with the class itself
 * registered as the location listener. On the first start it fetches the manager from the main
 * activity and picks the first enabled fine-accuracy provider. On each later start it picks again,
 * unless the current provider is "gps". Fixes at about (0,0) are dropped. Every other fix is
 * forwarded to ReceivedNewDevicePosition and to analytics.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.OS;
using zalraRen.Core;
using zalraRen.forms.Droid;
using Xamarin.Forms;
using System.Linq;
using Flurry.Analytics.Portable;


namespace zalraRen.Core
{
	public class LocatorAndroid : LocatorBase, ILocationListener
	{
		Android.Locations.LocationManager locationManager;
		string locationProvider;

		public const int REQUEST_CHECK_SETTINGS = 1;

		public LocatorAndroid ()
		{
		}

		/// <summary>
		/// Repeat calls return early, so the manager and its first provider choice are set up once.
		/// </summary>
		protected void InitializeLocationManager()
		{
			if (locationManager != null) {
				return;
			}

			locationManager = (LocationManager) MainActivity.theMainActivity.GetSystemService ("location");
			UpdateLocationProvider ();
		}

		protected void UpdateLocationProvider()
		{
			var criteria = new Criteria () {Accuracy = Accuracy.Fine};
			// The second argument limits results to enabled providers, and the first match is
			// taken.
			var acceptableLocationProviders = locationManager.GetProviders (criteria, true);

			if (acceptableLocationProviders.Any ()) {
				locationProvider = acceptableLocationProviders.First ();
			} else {
				System.Console.WriteLine("No location providers found.");	// don't log to analytics yet, as it's the default state when no network precludes updating of locations
				// A null provider makes StartListeningToLocationManager report
				// FailedToAcquireLocation instead of registering.
				locationProvider = null;
			}


			System.Console.WriteLine ("Using location provider '" + locationProvider + "'.");
		}

		protected override void StartListeningToLocation()
		{
			// The base start runs before the manager is set up.
			base.StartListeningToLocation();

            InitializeLocationManager();

			if (locationManager != null) {
				StartListeningToLocationManager ();
			}
		}

		protected override void StopListeningToLocation()
		{
			base.StopListeningToLocation();

			if (locationManager != null) {
				// Removes this listener's updates from whichever provider was registered.
				locationManager.RemoveUpdates (this);
			}
		}

		protected void StartListeningToLocationManager()
		{
			if (locationManager != null) {
				// Providers other than gps are re-evaluated on each start, so a newly enabled
				// provider can be picked up.
				if (locationProvider != "gps") {
					UpdateLocationProvider (); // check that GPS is still not providing satellite locations. Don't reassign locationProvider if we're still using gps.
				}

				if (locationProvider != null) {
					// A minimum time and distance of 0 ask for every update the provider produces.
					locationManager.RequestLocationUpdates (locationProvider, 0, 0, this);
				} else {
					this.FailedToAcquireLocation ();
				}
			}
		}


		/////  Location listener functions
		///
		public void OnLocationChanged(Android.Locations.Location location)
		{
            // The two limits differ: (0.000005, 0.0000005) is dropped, but (0.000005, 0.000002)
            // passes because its longitude exceeds 0.000001.
            if (Math.Abs(location.Latitude) <= 0.00001 && Math.Abs(location.Longitude) <= 0.000001)
            {
                // For some reason 0,0 is being passed as initial GPS override
                Console.WriteLine("Locator:OnPositionChanged - ignoring location of (0,0)");
                return;
            }

            // The one Accuracy value fills both accuracy arguments.
            ReceivedNewDevicePosition(location.Latitude, location.Longitude, location.Altitude, location.Accuracy,
			location.Accuracy);

            // Coordinates are narrowed to float for the analytics call.
            AnalyticsApi.SetLocation((float)location.Latitude, (float)location.Longitude, (float) location.Accuracy);
        }

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, [GeneratedEnum] Android.Locations.Availability status, Bundle extras)
		{
		}



		public async Task OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
            // manual creation of GPS switch is not necessary anymore
		}
	}
}
