// Stand-in for Android's activity manager: starts the launcher activity, gives activities their
// lifecycle, keeps the back stack, and hands intents for other apps (mail, maps, browser) to the phone
// to show. Starting and finishing happen as main-thread work (Phone.Post), as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace AndroidHost
{
	public static class Activities
	{
		static readonly List<Activity> stack = new List<Activity>();
		static Assembly app;

		/// <summary>The activity the user sees; null before launch and after the app closed.</summary>
		public static Activity Top { get { return stack.Count == 0 ? null : stack[stack.Count - 1]; } }
		/// <summary>True once the last activity has finished.</summary>
		public static bool Closed { get; private set; }

		/// <summary>Starts the app as a tap on its launcher icon: creates the [Activity(MainLauncher = true)] activity.</summary>
		public static void Launch(Assembly appAssembly)
		{
			app = appAssembly;
			var launcher = app.GetTypes().Single(t => Attribute(t) != null && Attribute(t).MainLauncher);
			Closed = false;
			Show(launcher);
		}

		/// <summary>The user leaves the app (home button, screen off).</summary>
		public static void Sleep()
		{
			if (Top == null) return;
			Top.PerformPause();
			Top.PerformStop();
		}

		/// <summary>The user comes back to the app.</summary>
		public static void Resume()
		{
			if (Top == null) return;
			Top.PerformRestart();
			Top.PerformStart();
			Top.PerformResume();
		}

		/// <summary>The user presses Back.</summary>
		public static void Back()
		{
			if (Top != null) Top.OnBackPressed();
		}

		static ActivityAttribute Attribute(Type t)
		{
			return (ActivityAttribute)System.Attribute.GetCustomAttribute(t, typeof(ActivityAttribute), false);
		}

		internal static void Start(Intent intent)
		{
			if (intent.Component != null) {
				if (!typeof(Activity).IsAssignableFrom(intent.Component) || Attribute(intent.Component) == null)
					throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName);
				Phone.Post(() => Show(intent.Component));
				return;
			}
			var target = intent;
			if (intent.Action == Intent.ActionChooser) target = (Intent)intent.Extras[Intent.ExtraIntent];
			Phone.Show(OtherApp(target));
		}

		/// <summary>What the app the intent goes to (mail, maps, browser) shows; throws when there is none.</summary>
		static string OtherApp(Intent intent)
		{
			Func<string, object> extra = name => intent.Extras.ContainsKey(name) ? intent.Extras[name] : null;
			if (intent.Action == Intent.ActionSendMultiple || intent.Action == "android.intent.action.SEND") {
				var to = extra(Intent.ExtraEmail) as string[];
				var streams = extra(Intent.ExtraStream) as IEnumerable<Android.OS.IParcelable>;
				return "mail (" + intent.Type + ")\nTo: " + (to == null ? "" : string.Join(", ", to))
					+ "\nSubject: " + extra(Intent.ExtraSubject)
					+ "\n" + extra(Intent.ExtraText)
					+ (streams == null ? "" : string.Concat(streams.Select(u => "\nAttachment: " + (((Android.Net.Uri)u).Path ?? u.ToString()))));
			}
			if (intent.Action == Intent.ActionView && intent.Data != null) {
				var scheme = intent.Data.Scheme;
				if (scheme == "geo") return "maps: " + intent.Data;
				if (scheme == "http" || scheme == "https") return "browser: " + intent.Data;
			}
			throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " dat=" + intent.Data + " }");
		}

		static void Show(Type type)
		{
			var previous = Top;
			if (previous != null) previous.PerformPause();
			var activity = (Activity)Activator.CreateInstance(type, true);
			stack.Add(activity);
			activity.PerformCreate();
			activity.PerformStart();
			activity.PerformResume();
			if (previous != null) {
				previous.PerformStop();
				if (Attribute(previous.GetType()).NoHistory) {
					stack.Remove(previous);
					previous.IsFinishing = true;
					previous.PerformDestroy();
				}
			}
		}

		internal static void Finish(Activity activity)
		{
			if (activity.IsFinishing) return;
			activity.IsFinishing = true;
			Phone.Post(() => {
				bool top = activity == Top;
				if (top) activity.PerformPause();
				stack.Remove(activity);
				if (top && Top != null) {
					Top.PerformRestart();
					Top.PerformStart();
					Top.PerformResume();
				}
				if (top) activity.PerformStop();
				activity.PerformDestroy();
				if (stack.Count == 0) Closed = true;
			});
		}
	}
}
