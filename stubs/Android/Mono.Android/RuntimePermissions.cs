// Stand-in for Android's runtime permissions (the system's "Allow / Deny" dialog): the device's user
// answers; the answer is kept per permission for the life of the process, and the top activity gets
// OnRequestPermissionsResult, as Android delivers it.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content.PM;

namespace AndroidHost
{
	public static class RuntimePermissions
	{
		static readonly Dictionary<string, bool> answers = new Dictionary<string, bool>();
		static readonly Dictionary<string, string> questions = new Dictionary<string, string> {
			{ "android.permission.ACCESS_FINE_LOCATION", "access this device's location" },
			{ "android.permission.WRITE_EXTERNAL_STORAGE", "access photos, media, and files on your device" },
			{ "android.permission.CAMERA", "take pictures and record video" },
		};

		/// <summary>null while the user was never asked, else whether they allowed it.</summary>
		public static bool? Answer(string permission)
		{
			lock (answers) { bool a; return answers.TryGetValue(permission, out a) ? a : (bool?)null; }
		}

		/// <summary>Android's shouldShowRequestPermissionRationale: true after the user denied.</summary>
		public static bool ShouldShowRationale(string permission) { return Answer(permission) == false; }

		/// <summary>Asks the user (prompt kind "permission", buttons "Allow" and "Deny") unless already allowed.</summary>
		public static async Task<bool> Request(string permission)
		{
			if (Answer(permission) == true) return true;
			string question;
			questions.TryGetValue(permission, out question);
			var answer = await Phone.Ask("permission", permission, "Allow this app to " + (question ?? permission) + "?", "Allow", "Deny");
			bool allowed = answer == "Allow";
			lock (answers) answers[permission] = allowed;
			Phone.Post(() => {
				var top = Activities.Top;
				if (top != null) top.OnRequestPermissionsResult(0, new[] { permission }, new[] { allowed ? Permission.Granted : Permission.Denied });
			});
			return allowed;
		}

		/// <summary>
		/// A library's requests (Plugin.Permissions, Xamarin.Essentials): each ends when the activity hands on
		/// Android's answer to that library, as on a phone.
		/// </summary>
		public class Requests
		{
			readonly Dictionary<string, TaskCompletionSource<bool>> pending = new Dictionary<string, TaskCompletionSource<bool>>();

			public Task<bool> Request(string permission)
			{
				if (Answer(permission) == true) return Task.FromResult(true);
				var request = new TaskCompletionSource<bool>();
				lock (pending) pending[permission] = request;
				var asked = RuntimePermissions.Request(permission);
				return request.Task;
			}

			public void HandOn(string[] permissions, Permission[] grantResults)
			{
				for (int i = 0; i < permissions.Length; i++) {
					TaskCompletionSource<bool> request;
					lock (pending) if (pending.TryGetValue(permissions[i], out request)) pending.Remove(permissions[i]);
					if (request != null) request.TrySetResult(grantResults[i] == Permission.Granted);
				}
			}
		}
	}
}
