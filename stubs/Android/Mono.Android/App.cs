// Stand-in for Mono.Android's Android.App: activities (their lifecycle is driven by AndroidHost.Activities,
// as Android's activity manager does), the [Activity] attribute, fragments and dialogs.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1,
	}

	public class Activity : Context
	{
		readonly FragmentManager fragmentManager = new FragmentManager();

		public FragmentManager FragmentManager { get { return fragmentManager; } }
		public bool IsFinishing { get; internal set; }
		/// <summary>The layout resource given to SetContentView.</summary>
		public int ContentView { get; private set; }

		public void SetContentView(int layoutResID) { ContentView = layoutResID; }
		public void Finish() { AndroidHost.Activities.Finish(this); }

		/// <summary>
		/// Always gets null here, because the host creates each activity fresh; Android passes the
		/// saved state when it re-creates one.
		/// </summary>
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual void OnBackPressed() { Finish(); }

		// The host's way into the protected callbacks.
		internal void PerformCreate() { OnCreate(null); }
		internal void PerformStart() { OnStart(); }
		internal void PerformRestart() { OnRestart(); }
		internal void PerformResume() { OnResume(); }
		internal void PerformPause() { OnPause(); }
		internal void PerformStop() { OnStop(); }
		internal void PerformDestroy() { OnDestroy(); }
	}

	public class Dialog : Java.Lang.Object
	{
		public Dialog(Context context, string message) { Context = context; Message = message; }
		public Context Context { get; private set; }
		public string Message { get; private set; }
	}

	public class Fragment : Java.Lang.Object
	{
		public string Tag { get; internal set; }
	}

	public class DialogFragment : Fragment
	{
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return null; }

		public void Show(FragmentManager manager, string tag)
		{
			manager.BeginTransaction().Add(0, this, tag).Commit();
			var dialog = OnCreateDialog(null);
			AndroidHost.Phone.Show("dialog: " + (dialog == null ? "" : dialog.Message));
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly List<Fragment> Fragments = new List<Fragment>();

		public Fragment FindFragmentByTag(string tag) { return Fragments.Find(f => f.Tag == tag); }
		public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Fragment> added = new List<Fragment>();

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			fragment.Tag = tag;
			added.Add(fragment);
			return this;
		}

		/// <summary>
		/// Adds the fragments at once and returns 0, ignoring the container id; Android schedules
		/// the commit on the main thread and returns a back-stack id or a negative number.
		/// </summary>
		public int Commit()
		{
			manager.Fragments.AddRange(added);
			return 0;
		}
	}
}
