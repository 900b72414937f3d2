/*
 * Launcher activity with the splash theme that at once starts MainActivity; NoHistory keeps it out
 * of the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;

namespace zalraRen.forms.Droid
{
    /// <summary>
    /// Rotation and size changes do not recreate this activity.
    /// </summary>
    [Activity(Label = "zalraRen", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.Orientation))]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var intent = new Intent(this, typeof(MainActivity));
            this.StartActivity(intent);
        }
    }
}
