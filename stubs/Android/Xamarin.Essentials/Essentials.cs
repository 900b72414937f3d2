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
		public static void Init(Activity activity, Bundle bundle) { }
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
				return await RuntimePermissions.Request(AndroidPermission) ? PermissionStatus.Granted : PermissionStatus.Denied;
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
