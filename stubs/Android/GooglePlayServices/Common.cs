// Stand-in for Google Play services' Android.Gms.Common: this phone has Play services (Success).
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
		public const int ServiceVersionUpdateRequired = 2;
		public const int ServiceDisabled = 3;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		/// <summary>
		/// This always answers Success, unlike Google's, which checks the device's Play services.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Context context) { return ConnectionResult.Success; }

		public bool IsUserResolvableError(int errorCode)
		{
			return errorCode >= ConnectionResult.ServiceMissing && errorCode <= ConnectionResult.ServiceDisabled;
		}

		public string GetErrorString(int errorCode) { return "Google Play services error " + errorCode; }

		public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
		{
			return new Dialog(activity, "Get Google Play services: " + GetErrorString(errorCode));
		}
	}
}
