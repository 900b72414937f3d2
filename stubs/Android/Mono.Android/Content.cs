// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: contexts,
// intents, the clipboard (the phone shows what is copied), the package manager (reads
// AndroidManifest.xml beside the app) and the asset manager (reads the folder Assets beside the app).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string LocationService = "location";

		static readonly Context application = new Context();
		static readonly ClipboardManager clipboard = new ClipboardManager();
		static readonly AssetManager assets = new AssetManager();

		public virtual Context ApplicationContext { get { return application; } }
		public PackageManager PackageManager { get { return PackageManager.Instance; } }
		public string PackageName { get { return PackageManager.Manifest.PackageName; } }
		public AssetManager Assets { get { return assets; } }

		public virtual void StartActivity(Intent intent)
		{
			AndroidHost.Activities.Start(intent);
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name) {
			case ClipboardService: return clipboard;
			case LocationService: return Android.Locations.LocationManager.Instance;
			// Only the clipboard and location services exist here; any other name gives null,
			// where Android would return its service.
			default: return null;
			}
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

		/// <summary>
		/// The context is ignored and the intent names just the class, while Android takes the
		/// package from the context.
		/// </summary>
		public Intent(Context packageContext, Type type) { Component = type; }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		/// <summary>The class the intent names (Android's component).</summary>
		public Type Component { get; private set; }

		public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
		public Intent PutExtra(string name, Java.Lang.ICharSequence value) { Extras[name] = value; return this; }
		public Intent PutParcelableArrayListExtra(string name, IList<Android.OS.IParcelable> value) { Extras[name] = value; return this; }
		public Intent SetType(string type) { Type = type; return this; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Extras[ExtraIntent] = target;
			chooser.Extras[ExtraTitle] = title;
			return chooser;
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		string text;

		/// <summary>As from Android 13 on, the phone shows what was copied.</summary>
		public string Text { get { return text; } set { text = value; AndroidHost.Phone.Show("clipboard: " + value); } }
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();
		static PackageInfo manifest;

		/// <summary>The manifest beside the app: &lt;manifest package=... android:versionName=...&gt;.</summary>
		internal static PackageInfo Manifest
		{
			get {
				if (manifest == null) {
					XNamespace android = "http://schemas.android.com/apk/res/android";
					var root = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AndroidManifest.xml")).Root;
					manifest = new PackageInfo { PackageName = (string)root.Attribute("package"), VersionName = (string)root.Attribute(android + "versionName") };
				}
				return manifest;
			}
		}

		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			// Flags are ignored, and an unknown name throws a plain Exception, whereas Android
			// throws PackageManager.NameNotFoundException.
			if (packageName != Manifest.PackageName) throw new Exception("NameNotFoundException: " + packageName);
			return Manifest;
		}
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		static string Root { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets"); } }

		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(Root, fileName));
		}

		public string[] List(string path)
		{
			var dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new string[0];
			return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}
	}
}
