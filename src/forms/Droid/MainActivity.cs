/*
 * Hosts the Android side of the app. On creation it records the app version, OS string and
 * clipboard service in shared statics, initializes Xamarin.Forms, maps, analytics and Essentials,
 * and then loads the shared App. On the first resume it checks for Google Play Services and, when
 * the problem can be fixed by the user, shows the platform's error dialog through a small fragment
 * wrapper. Start and stop open and close an analytics session. Permission and activity results are
 * routed to the plugins and the location service that handle them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Gms.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using zalraRen.Core;
using Flurry.Analytics;

namespace zalraRen.forms.Droid
{
	/// <summary>
	/// Wraps an existing Dialog so it can be shown and managed through the FragmentManager; it
	/// builds no dialog of its own.
	/// </summary>
	class ErrorDialogFragment : DialogFragment
	{
		public ErrorDialogFragment (Dialog dialog)
		{
			Dialog = dialog;
		}

		public Dialog Dialog { get; private set; }

		//	Return the dialog that was passed in when this class was constructed.
		public override Dialog OnCreateDialog (Bundle savedInstanceState)
		{
			return Dialog;
		}
	}

	/// <summary>
	/// Orientation and screen-size changes are declared as handled, so Android does not recreate
	/// the activity on rotation and OnCreate does not run again then.
	/// </summary>
	[Activity( Label = "zalraRen.forms.Droid",
		Icon = "@drawable/icon",
		Theme = "@style/zalraRenTheme",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		MainLauncher = false
	)]
	public class MainActivity : FormsAppCompatActivity
	{
		#region Properties

		/// <summary>
		/// Set in OnCreate; it stays null until the activity has been created.
		/// </summary>
		public static Android.Content.ClipboardManager AndroidClipboardManager
		{
			get;
			private set;
		}

		/// <summary>
		/// False until the first OnResume runs the check, and also false when the services are
		/// missing or need user action.
		/// </summary>
		public bool IsGooglePlayServicesInstalled { get; set; }

		#endregion Properties

		#region Overrides
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate(bundle);

			// Now that the system is initialized, we can find out what the app's version number and OS is
			Context context = ApplicationContext;
			// These statics feed the mail subject line that the help pages build.
			AppInfo.Version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
			DeviceUtil.OSVersion = Android.OS.Build.VERSION.SdkInt.ToString () + " (" + Android.OS.Build.VERSION.Sdk + ")";
			AndroidClipboardManager = (Android.Content.ClipboardManager)GetSystemService (Android.Content.Context.ClipboardService);

			// Published before Forms.Init and LoadApplication, so the static accessor already
			// returns this activity while the shared App is being built.
			_theMainActivity = this;
			// Forms is initialized before the maps package and before LoadApplication creates any
			// pages.
			global::Xamarin.Forms.Forms.Init( this, bundle );
			global::Xamarin.FormsMaps.Init (this, bundle);
			FlurryAgent.Init(global::Xamarin.Forms.Forms.Context, "YOUR_FLURRY_API_KEY");

			LoadApplication( new App() );
			Xamarin.Essentials.Platform.Init( this, bundle );
		}

		protected override void OnResume()
		{
			base.OnResume();
			System.Console.WriteLine("MainActivity:OnResume");
			// The check runs once per activity instance; later resumes reuse the stored result,
			// even if the user fixed the problem through the dialog.
			if( ! _testedForGooglePlayServices )
			{
				_testedForGooglePlayServices = true;
				IsGooglePlayServicesInstalled = TestIfGooglePlayServicesIsInstalled();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			System.Console.WriteLine("MainActivity:OnPause");
		}
		protected override void OnRestart()
		{
			base.OnRestart();
			System.Console.WriteLine("MainActivity:OnRestart");
		}
		protected override void OnStart()
		{
			base.OnStart();
			System.Console.WriteLine("MainActivity:OnStart");
			// Flurry.Analytics
            FlurryAgent.OnStartSession(this);
		}
		protected override void OnStop()
		{
			base.OnStop();
			System.Console.WriteLine("MainActivity:OnStop");
			// Flurry.Analytics
            FlurryAgent.OnEndSession(this);
		}

		/// <summary>
		/// Returns true only for a success code. A user-resolvable error shows the Play Services
		/// error dialog tagged with InstallGooglePlayServicesId and still returns false; any other
		/// error returns false with nothing shown.
		/// </summary>
		bool TestIfGooglePlayServicesIsInstalled()
		{
			Context context = ApplicationContext;
			GoogleApiAvailability googleApiAvailability = GoogleApiAvailability.Instance;
			int resultCode = googleApiAvailability.IsGooglePlayServicesAvailable( context );

			if( resultCode == ConnectionResult.Success )
			{
				Console.WriteLine( "Google Play Services is installed on this device." );
				return true;
			}

			if( googleApiAvailability.IsUserResolvableError( resultCode ) )
			{
				// Google Play Services is not installed, but we can let the user fix it
				string errorString = googleApiAvailability.GetErrorString( resultCode );
				Console.WriteLine( "There is a problem with Google Play Services on this device: {0} - {1}",
						resultCode, errorString );

				// Create and show the dialog.
				Dialog errorDialog = googleApiAvailability.GetErrorDialog( this, resultCode, MainActivity.InstallGooglePlayServicesId );
				ErrorDialogFragment dialogFragment = new ErrorDialogFragment( errorDialog );
				dialogFragment.Show( FragmentManager, "GooglePlayServicesDialog" );
			}

			return false;
		}


		#endregion Overrides

		#region Static Methods and Properties
		#region Public Members
		public static MainActivity theMainActivity
		{
			get
			{
				return _theMainActivity;
			}
		}
		#endregion Public Members
		#endregion Static Methods and Properties

		#region Public Methods
		/// <summary>
		/// Passes each permission result to both permission libraries, so whichever one made the
		/// request receives its answer.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			global::Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
		/// <summary>
		/// Only the location-settings request code is handled, and only when the active locator is
		/// the Android implementation; other codes are ignored here.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Intent data)
		{
			if (requestCode == LocatorAndroid.REQUEST_CHECK_SETTINGS) {
				LocatorAndroid locatorAndroid = ServiceLocator.theLocator as LocatorAndroid;
				if (locatorAndroid != null) {
					locatorAndroid.OnActivityResult (requestCode, resultCode, data);
				}
			}
		}

		/// <summary>
		/// Request code attached to the Play Services error dialog.
		/// </summary>
		public static readonly int InstallGooglePlayServicesId = 1000;

		#endregion Methods

		#region Protected Members 

		/// <summary>
		/// Instance field, so a new activity instance runs the check again.
		/// </summary>
		protected bool _testedForGooglePlayServices;
		protected static MainActivity _theMainActivity = null;
		#endregion Protected Members 
	}
}
