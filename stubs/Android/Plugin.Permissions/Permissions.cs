// Stand-in for Plugin.Permissions (Android): CrossPermissions.Current checks and requests Android
// permissions; the device's user grants or denies, through AndroidHost.RuntimePermissions. Storage and
// Photos are both the storage permission on Android.
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidHost;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission
	{
		Unknown,
		Camera,
		Location,
		Photos,
		Storage,
	}

	public enum PermissionStatus
	{
		Denied,
		Disabled,
		Granted,
		Restricted,
		Unknown,
	}

	public interface IPermissions
	{
		Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
		Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
		Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
	}
}

namespace Plugin.Permissions
{
	public static class CrossPermissions
	{
		public static IPermissions Current { get { return PermissionsImplementation.Current; } }
	}

	public class PermissionsImplementation : IPermissions
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
		readonly RuntimePermissions.Requests requests = new RuntimePermissions.Requests();

		static string AndroidName(Permission permission)
		{
			switch (permission) {
			case Permission.Camera: return "android.permission.CAMERA";
			case Permission.Location: return "android.permission.ACCESS_FINE_LOCATION";
			case Permission.Photos:
			case Permission.Storage: return "android.permission.WRITE_EXTERNAL_STORAGE";
			default: return null;
			}
		}

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
		{
			var name = AndroidName(permission);
			var answer = name == null ? null : RuntimePermissions.Answer(name);
			return Task.FromResult(answer == null ? PermissionStatus.Unknown : answer.Value ? PermissionStatus.Granted : PermissionStatus.Denied);
		}

		public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
		{
			var name = AndroidName(permission);
			return Task.FromResult(name != null && RuntimePermissions.ShouldShowRationale(name));
		}

		/// <summary>
		/// Permissions are requested one at a time, already granted ones too; the real plugin asks
		/// Android once for all those not yet granted.
		/// </summary>
		public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			var results = new Dictionary<Permission, PermissionStatus>();
			foreach (var permission in permissions) {
				var name = AndroidName(permission);
				results[permission] = name == null ? PermissionStatus.Unknown
					: await requests.Request(name) ? PermissionStatus.Granted : PermissionStatus.Denied;
			}
			return results;
		}

		/// <summary>The activity hands on Android's answer, which ends the requests waiting for it.</summary>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			// The request code is ignored here; the real plugin handles only answers to its own
			// request.
			requests.HandOn(permissions, grantResults);
		}
	}
}
