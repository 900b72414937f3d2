// Stand-in for the Android half of Xamarin.Essentials that the app calls: Platform.Init and the
// location permission (the device's user grants or denies, through AndroidHost.RuntimePermissions).
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using AndroidHost;

namespace Xamarin.Essentials
{
	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Disabled,
		Granted,
		Restricted,
	}

	public static class Platform
	{
		internal static readonly RuntimePermissions.Requests Requests = new RuntimePermissions.Requests();

		public static void Init(Activity activity, Bundle bundle) { }

		/// <summary>The activity hands on Android's answer, which ends the permission requests waiting for it.</summary>
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			Requests.HandOn(permissions, grantResults);
		}
	}

	public static class Permissions
	{
		public abstract class BasePermission
		{
			internal abstract string AndroidPermission { get; }

			public Task<PermissionStatus> CheckStatusAsync()
			{
				var answer = RuntimePermissions.Answer(AndroidPermission);
				return Task.FromResult(answer == null ? PermissionStatus.Unknown : answer.Value ? PermissionStatus.Granted : PermissionStatus.Denied);
			}

			public async Task<PermissionStatus> RequestAsync()
			{
				return await Platform.Requests.Request(AndroidPermission) ? PermissionStatus.Granted : PermissionStatus.Denied;
			}
		}

		public class LocationWhenInUse : BasePermission
		{
			internal override string AndroidPermission { get { return "android.permission.ACCESS_FINE_LOCATION"; } }
		}

		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
		{
			return new TPermission().CheckStatusAsync();
		}

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
		{
			return new TPermission().RequestAsync();
		}
	}
}
