// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android.Text, Android.Net and Android.Util:
// bundles, the device's Build values (plain settings with an ordinary phone's defaults), the external
// storage folder (under $HOME), Html.FromHtml and Uri.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public interface IParcelable
	{
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
	}

	public static class Build
	{
		public static string Fingerprint { get; set; } = "google/sargo/sargo:9/PQ3B.190801.002/5674421:user/release-keys";
		public static string Model { get; set; } = "Pixel 3a";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
			public static string Sdk { get { return ((int)SdkInt).ToString(); } }
		}
	}

	public static class Environment
	{
		/// <summary>The phone's shared storage: a folder "sdcard" in $HOME.</summary>
		public static Java.IO.File ExternalStorageDirectory
		{
			get {
				var home = System.Environment.GetEnvironmentVariable("HOME") ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
				var dir = new Java.IO.File(Path.Combine(home, "sdcard"));
				dir.Mkdirs();
				return dir;
			}
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence
	{
	}

	public static class Html
	{
		class Spanned : Java.Lang.Object, ISpanned
		{
			readonly string text;
			public Spanned(string text) { this.text = text; }
			public override string ToString() { return text; }
		}

		/// <summary>The text of the HTML: line breaks for br and paragraphs, tags dropped, entities decoded.</summary>
		public static ISpanned FromHtml(string source)
		{
			var text = Regex.Replace(source ?? "", @"\s+", " ");
			text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</li>|</h\d>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", "");
			return new Spanned(WebUtility.HtmlDecode(text).Trim());
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string text;
		Uri(string text) { this.text = text; }

		public static Uri Parse(string uriString) { return new Uri(uriString); }

		public string Scheme { get { int i = text.IndexOf(':'); return i < 0 ? null : text.Substring(0, i); } }
		/// <summary>The path of a file: URI (its local file); null for others.</summary>
		public string Path { get { return Scheme == "file" ? "/" + text.Substring(5).TrimStart('/') : null; } }
		public override string ToString() { return text; }
	}
}

namespace Android.Util
{
	/// <summary>Only here so that the namespace exists (SplashScreen.cs and RatingView.cs import it).</summary>
	public static class Log
	{
	}
}
