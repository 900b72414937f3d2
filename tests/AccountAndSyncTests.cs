using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace zalraRen.Tests
{
	/// <summary>What the account and synchronisation tests share: the server's users, and the user's ways through the app.</summary>
	static class AccountSync
	{
		public const string Password = "password1";

		/// <summary>Registers a user on the server as the app does.</summary>
		public static void Register(string server, string email)
		{
			Post(server + "/api/v1/users/register", null, "client_id=YOUR_CLIENT_ID&client_secret=YOUR_CLIENT_SECRET&email=" + email + "&password=" + Password + "&blog_url=");
		}

		/// <summary>A check-in the user made on another phone: registered, logged in and synchronised.</summary>
		public static void CheckInElsewhere(string server, string email, int placeId, string comment)
		{
			Register(server, email);
			var token = (string)Post(server + "/api/v1/oauth/create", null, "client_id=YOUR_CLIENT_ID&client_secret=YOUR_CLIENT_SECRET&email=" + email + "&password=" + Password)["access_token"];
			var payload = new JObject { ["guid"] = Guid.NewGuid().ToString(), ["when"] = "2024-03-01 10:00:00", ["latitude"] = 19.43, ["longitude"] = -99.13, ["comment"] = comment, ["server_place_id"] = placeId, ["rating"] = 0.8 };
			var items = new JArray(new JObject { ["type"] = "insert_or_update_object", ["object_type"] = "checkin", ["payload"] = payload });
			Assert.Equal("ok", (string)Post(server + "/api/v1/utilities/synchronize", token, new JObject { ["items"] = items }.ToString())["items"][0]["status"]);
		}

		static JObject Post(string url, string token, string body)
		{
			using (var web = new WebClient()) {
				if (token != null) web.Headers["Authorization"] = "token " + token;
				else web.Headers["Content-Type"] = "application/x-www-form-urlencoded";
				try { return JObject.Parse(web.UploadString(url, body)); }
				catch (WebException e) { return JObject.Parse(new StreamReader(e.Response.GetResponseStream()).ReadToEnd()); }
			}
		}

		public static string[] Login(string email)
		{
			return new[] { "tap Settings", "tap Login / Register", "type 3 " + email, "type 5 " + Password, "tap Login", "wait 1" };
		}

		/// <summary>Home → Check-in → a place, a comment long enough, optionally a photo → Check-In; ends on the page that follows.</summary>
		public static string[] CheckIn(string place, string photo = null)
		{
			var commands = new[] { "tap Check-in", "answer Allow", "gps 19.4326 -99.1332 2240 5", "tap " + place, "type 12 A lovely shady camp with clean water and friendly hosts." };
			if (photo != null) commands = commands.Concat(new[] { "tap Take Photo", "answer Allow", "photo " + photo }).ToArray();
			return commands.Concat(new[] { "tap Check-In", "answer OK" }).ToArray();
		}

		/// <summary>Home → Check-in → Add New Place: the wizard through to Save, back on the home page.</summary>
		public static string[] NewPlace(string name)
		{
			return new[] { "tap Check-in", "answer Allow", "gps 19.4400 -99.1200 2240 5", "tap Add New Place", "answer YES", "tap Next",
				"tap Use these coordinates", "tap Wild Camping", "tap Next", "type 2 " + name, "tap Next",
				"type 2 A quiet flat hilltop spot with a view over the city lights.", "tap Next", "tap Next", "tap Unknown",
				"tap Next", "tap Next", "answer OK", "tap Save", "answer OK" };
		}

		/// <summary>The screen the device showed after the given command (its last use).</summary>
		public static string After(string shown, string command)
		{
			int start = shown.LastIndexOf("\n> " + command + "\n", StringComparison.Ordinal);
			Assert.True(start >= 0, "no command " + command);
			int end = shown.IndexOf("\n> ", start + 3, StringComparison.Ordinal);
			return end < 0 ? shown.Substring(start) : shown.Substring(start, end - start);
		}

		/// <summary>All the device showed from the given command (its first use) on.</summary>
		public static string From(string shown, string command)
		{
			int start = shown.IndexOf("\n> " + command + "\n", StringComparison.Ordinal);
			Assert.True(start >= 0, "no command " + command);
			return shown.Substring(start);
		}

		/// <summary>The alerts the device showed, each once, in order (their first line).</summary>
		public static string[] Alerts(string shown)
		{
			return shown.Split('\n').Where(l => l.StartsWith(">> alert: ")).Select(l => l.Substring(10)).Distinct().ToArray();
		}
	}

	/// <summary>On a server of its own: a user registered by another test would make the Synchronize page offer a download.</summary>
	public class PreferencesTests : IClassFixture<ServerFixture>
	{
		readonly string server;
		public PreferencesTests(ServerFixture fixture) { server = fixture.Url; }

		[Fact]
		public void PreferencesAreSavedAndUsedByTheOtherPages()
		{
			var home = Harness.NewHome();
			Harness.Device(home, server, "tap Settings", "tap Preferences", "toggle 2", "tap Units", "tap English", "tap GPS Format",
				"tap H dd° mm.mmm'", "type 8 me@example.com", "type 10 myroadblog.example", "tap Save Changes");
			var shown = Harness.Device(home, server, "tap Settings", "tap Preferences", "back", "tap Login / Register", "back",
				"tap Synchronize", "back", "back", "tap List", "answer Allow", "gps 19.4326 -99.1332 2240 5", "tap Bosque Camp");
			var prefs = AccountSync.After(shown, "tap Preferences");
			Assert.Contains("switch off", prefs);
			Assert.Contains("\"English\"", prefs);
			Assert.Contains("\"H dd° mm.mmm'\"", prefs);
			Assert.Contains("entry \"myroadblog.example\"", prefs);
			Assert.Contains("entry \"me@example.com\"", AccountSync.After(shown, "tap Login / Register"));
			Assert.Contains("switch off", AccountSync.After(shown, "tap Synchronize"));
			var place = Harness.LastScreen(shown);
			Assert.Contains("GPS: N 19°25.560', W 99°8.400'", place);
			Assert.Contains("Altitude: 7,349 ft", place);
			Assert.Contains("Distance: 0.6 mi", place);
		}
	}

	public class AccountTests : IClassFixture<ServerFixture>
	{
		readonly string server;
		readonly ServerFixture fixture;
		public AccountTests(ServerFixture fixture) { server = fixture.Url; this.fixture = fixture; }

		[Fact]
		public void LoginLogoutAndForgotPassword()
		{
			AccountSync.Register(server, "joe@example.com");
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(AccountSync.Login("Joe@Example.com"),
				"tap Login / Register", "tap Logout", "tap Forgot Password?", "answer OK", "wait 1"));
			Assert.Contains("== Settings ==", AccountSync.After(shown, "tap Login"));
			Assert.Contains("Status: LOGGED IN", AccountSync.After(shown, "tap Login / Register"));
			var screen = Harness.LastScreen(shown);
			Assert.Contains("Status: NOT LOGGED IN", screen);
			Assert.Contains("Your password has been reset; please check your e-mail", screen);
			// The e-mail, password and client secret went in the form body: the server's log of the URLs holds none of them.
			Assert.Contains("POST /api/v1/oauth/create\n", fixture.Log);
			Assert.DoesNotContain("password=", fixture.Log);
			Assert.DoesNotContain("client_secret", fixture.Log);
		}

		[Fact]
		public void LoginChecksItsFieldsAndOffersAResetOnTheServersWrongPasswordAnswer()
		{
			AccountSync.Register(server, "ann@example.com");
			var shown = Harness.Device(Harness.NewHome(), server, "tap Settings", "tap Login / Register",
				"type 3 ann@", "tap Login", "answer OK", "tap Forgot Password?", "answer OK",
				"type 3 ann@example.com", "tap Login", "answer OK",
				"type 5 wrong", "tap Login", "wait 1", "answer Reset Password", "answer OK", "wait 1", "answer OK",
				"type 3 nobody@example.com", "tap Forgot Password?", "answer OK", "wait 1");
			Assert.Equal(new[] { "Error - Please enter a valid e-mail address  [OK]", " - Please enter a valid e-mail address!  [OK]",
				"Error - Please enter a password  [OK]", "Error - Error logging in.  Did you forget your password?  [Reset Password] [Try Again]",
				"Reset Password - Reset password for user ann@example.com?  [OK] [Cancel]", " - Your password has been reset; please check your e-mail  [OK]",
				"Reset Password - Reset password for user nobody@example.com?  [OK] [Cancel]",
				"Error - Error resetting password; make sure the e-mail is correct and try again." }, AccountSync.Alerts(shown));
			Assert.Contains("Status: NOT LOGGED IN", Harness.LastScreen(shown));
		}

		[Fact]
		public void RegisterThenLogsInAutomatically()
		{
			var shown = Harness.Device(Harness.NewHome(), server, "tap Settings", "tap Login / Register", "tap Register",
				"type 2 New@Example.com", "type 5 newblog.example", "type 7 password1", "type 9 password1", "tap 10", "wait 1",
				"tap Settings", "tap Login / Register");
			Assert.Contains("== Main Menu ==", AccountSync.After(shown, "wait 1"));
			var screen = Harness.LastScreen(shown);
			Assert.Contains("Status: LOGGED IN", screen);
			Assert.Contains("entry \"New@Example.com\"", screen);
		}

		[Fact]
		public void RegisterChecksItsFieldsAndShowsTheServersError()
		{
			AccountSync.Register(server, "taken@example.com");
			var shown = Harness.Device(Harness.NewHome(), server, "tap Settings", "tap Login / Register", "tap Register",
				"type 2 taken", "tap 10", "answer OK", "type 2 taken@example.com", "tap 10", "answer OK",
				"type 7 short", "tap 10", "answer OK", "type 7 password1", "type 9 password2", "tap 10", "answer OK",
				"type 9 password1", "tap 10", "wait 1");
			Assert.Equal(new[] { "Error - Please enter a valid e-mail address.  [OK]", "Error - Please enter a password  [OK]",
				"Error - Your password must be at least 8 characters in length  [OK]",
				"Error - The passwords you entered don't match; please double check and try again  [OK]",
				"Error - Registration Error: Email has already been taken  [OK]" }, AccountSync.Alerts(shown));
		}

		[Fact]
		public void LoggedInPhonePingsAtStartupAndOffersTheOfflineMap()
		{
			AccountSync.Register(server, "maps@example.com");
			var home = Harness.NewHome();
			Harness.Device(home, server, AccountSync.Login("maps@example.com"));
			var shown = Harness.Device(home, server, "wait 1", "tap Offline Map");
			Assert.Contains("Pong:", shown);
			Assert.Contains("== Offline Map ==", Harness.LastScreen(shown));
		}
	}

	public class SyncUploadTests : IClassFixture<ServerFixture>
	{
		readonly string server;
		public SyncUploadTests(ServerFixture fixture) { server = fixture.Url; }

		[Fact]
		public void SynchronizePageAsksToLoginThenToUploadAndToDownload()
		{
			AccountSync.Register(server, "page@example.com");
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(AccountSync.CheckIn("Casa Verde Hostel Garden"),
				"back", "tap Settings", "tap Synchronize", "tap Refresh", "answer OK",
				"type 3 page@example.com", "type 5 " + AccountSync.Password, "tap Login", "wait 1",
				"tap Refresh", "answer OK", "wait 1", "toggle 2", "tap Refresh", "wait 1", "answer OK", "wait 1"));
			Assert.Contains("Check-Ins: 1", AccountSync.After(shown, "tap Synchronize"));
			Assert.Equal(new[] { " - You need to login so we can synchronize your data with the server.  Would you like to login now?  [OK] [Cancel]",
				" - You need to upload your data to the server.  This will ensure that it is never lost.  Would you like to upload your data now?  [OK] [Cancel]",
				" - Updates are available for download.  Would you like to download them now (0.0 MB)?  [OK] [Cancel]" },
				AccountSync.Alerts(AccountSync.From(shown, "tap Synchronize")));
			var screen = Harness.LastScreen(shown);
			Assert.Contains("Database is up to date", screen);
			Assert.Contains("Items Out of Date: 0", screen);
			Assert.Contains("Completely synchronized", screen);
			Assert.Contains("No objects require synchronization", screen);
		}

		[Fact]
		public void UploadsCheckInCorrectionIssueThenImageAndDatabaseInfoCompactsTheImage()
		{
			AccountSync.Register(server, "up@example.com");
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(AccountSync.Login("up@example.com"), "back",
				AccountSync.CheckIn("Bosque Camp", Path.Combine(Harness.Dir, "Assets", "GearsIcon.png")),
				"pick 21 No Wi-Fi", "tap Save Corrections", "answer OK", "tap List", "tap Bosque Camp", "tap Report a Problem", "answer OK",
				"tap This place is closed or doesn't exist", "tap This place is permanently closed.", "answer SUBMIT", "answer OK",
				"back", "back", "tap Settings", "tap Synchronize", "tap Refresh", "answer OK", "wait 2", "back",
				"tap Database Info", "tap Export Database", "answer Allow", "tap Compact Database", "answer OK"));
			Assert.Contains("Objects needing synchronization:\n\tCheck-Ins: 1\n\tCorrections: 1\n\tIssues: 1\n\tImages: 1", AccountSync.After(shown, "tap Refresh"));
			Assert.Contains("No objects require synchronization", AccountSync.After(shown, "wait 2"));
			using (var web = new System.Net.WebClient())
				Assert.Contains("<img src=\"/images/", web.DownloadString(server + "/places/101/show_photos"));
			var info = AccountSync.After(shown, "tap Database Info");
			Assert.Contains("1/1 images synchronized", info);
			Assert.Contains("Subject: zalraRen Database", AccountSync.After(shown, "answer Allow"));
			Assert.Contains("zalraren_local.sqlite3", AccountSync.After(shown, "answer Allow"));
			var compacted = Harness.LastScreen(shown);
			Assert.Contains("0.0 megabytes in images\n\t0/0 images synchronized", compacted);
			Assert.Contains("\"Compact Database\" (disabled)", compacted);
		}

		[Fact]
		public void ServerThatLostTheTokenAndThePlaceLogsOutAndRequeuesThePlaceAndItsCorrection()
		{
			AccountSync.Register(server, "lost@example.com");
			var home = Harness.NewHome();
			Harness.Device(home, server, Harness.Steps(AccountSync.Login("lost@example.com"), "back", AccountSync.NewPlace("Ridge Spot"),
				"tap Settings", "tap Synchronize", "tap Refresh", "answer OK", "wait 1", "back", "back",
				"tap List", "tap Ridge Spot", "tap Make a Correction", "pick 16 Hot", "tap Save Corrections", "answer OK"));
			using (var other = new ServerFixture()) {
				AccountSync.Register(other.Url, "lost@example.com");
				var shown = Harness.Device(home, other.Url, Harness.Steps("wait 1", AccountSync.Login("lost@example.com"),
					"tap Synchronize", "tap Refresh", "answer OK", "wait 1"));
				Assert.Contains("Status: NOT LOGGED IN", AccountSync.After(shown, "tap Login / Register"));
				Assert.Contains("Objects needing synchronization:\n\tPlaces: 1\n\tCorrections: 1\n", Harness.LastScreen(shown));
			}
			// The correction waits for its place to be sent again, no longer naming the id the other server gave it.
			Assert.Equal(0, Phone.Saved<zalraRen.Core.LocalPlaceCorrection>(home).Single().ServerPlaceId);
		}
	}

	public class SyncDownloadTests : IClassFixture<ServerFixture>
	{
		readonly string server;
		public SyncDownloadTests(ServerFixture fixture) { server = fixture.Url; }

		[Fact]
		public void MissingCheckInsAsksToLoginThenBringsTheServersCheckInsBack()
		{
			AccountSync.CheckInElsewhere(server, "history@example.com", 102, "Slept in the garden, quiet and safe, friendly staff at the desk.");
			var home = Harness.NewHome();
			var shown = Harness.Device(home, server, "tap Check-in history", "tap Missing Check-Ins?", "answer OK", "answer OK",
				"type 3 history@example.com", "type 5 " + AccountSync.Password, "tap Login", "wait 1", "tap Missing Check-Ins?", "answer OK", "wait 1");
			Assert.Contains("No Check-Ins Found", AccountSync.After(shown, "tap Check-in history"));
			Assert.Equal(new[] { "Missing Check-Ins? - If you are missing some check-ins, we can try to synchronize them from the server.  Would you like to continue?  [OK] [Cancel]",
				" - You need to login so we can synchronize your data with the server.  Would you like to login now?  [OK] [Cancel]",
				" - We have finished synchronizing your check-ins from the server  [OK]" }, AccountSync.Alerts(shown));
			Assert.Contains("row Casa Verde Hostel Garden / 03/01/2024", Harness.LastScreen(shown));
			// The rating comes with it, and counts as the user's, to be sent with the check-in again.
			var checkIn = Phone.Saved<zalraRen.Core.LocalCheckIn>(home).Single();
			Assert.Equal(0.8f, checkIn.UserRating);
		}

		[Fact]
		public void DownloadThatFailsItsIntegrityCheckIsReportedAndCanBeRetried()
		{
			AccountSync.Register(server, "first@example.com");
			var home = Harness.NewHome();
			var run = Task.Run(() => Harness.Device(home, server, "tap Settings", "tap Synchronize", "toggle 2", "tap Refresh", "wait 3",
				"answer OK", "wait 1", "answer OK", "back", "tap Synchronize", "wait 1", "answer OK", "wait 1"));
			// The phone has been told the blogs database's fingerprint once it has opened its own copy to compare;
			// a new user's blog then changes that database on the server before the phone downloads it.
			for (int i = 0; i < 400 && !Directory.GetFiles(home, "blogs.sqlite3", SearchOption.AllDirectories).Any(); i++) Thread.Sleep(50);
			AccountSync.Register(server, "second@example.com");
			var shown = run.Result;
			var failed = AccountSync.From(shown, "wait 3");
			Assert.Contains(">> alert: Error - The downloaded file failed the integrity check.  Try again.  [OK]", failed);
			Assert.Contains("Database download error; failed integrity check", failed);
			Assert.Contains("Database is up to date", Harness.LastScreen(shown));
		}

		[Fact]
		public void PlaceAddedOnThePhoneComesBackInTheDownloadedDatabaseAndTheLocalCopyGoes()
		{
			AccountSync.Register(server, "place@example.com");
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps("tap Settings", "tap Preferences", "type 10 ridgeblog.example",
				"tap Save Changes", "back", AccountSync.Login("place@example.com"), "back", AccountSync.NewPlace("Hilltop Spot"),
				"tap Settings", "tap Synchronize", "tap Refresh", "answer OK", "wait 1", "toggle 2", "back", "tap Synchronize", "wait 1",
				"answer OK", "wait 1", "back", "back", "tap List", "gps 19.4400 -99.1200 2240 5", "tap Hilltop Spot"));
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(AccountSync.After(shown, "gps 19.4400 -99.1200 2240 5"), "\"Hilltop Spot\""));
			// The server's place, credited to the blog the phone sent with its data; the phone's own copy said "You (thanks!)".
			Assert.Contains("Contributed By: ridgeblog.example", Harness.LastScreen(shown));
		}
	}

	public class AutoSyncTests : IClassFixture<ServerFixture>
	{
		readonly string server;
		public AutoSyncTests(ServerFixture fixture) { server = fixture.Url; }

		[Fact]
		public void TimerDownloadsWithoutAskingAndNagsToLoginOnTheHomePage()
		{
			AccountSync.Register(server, "timer@example.com");   // a new user's blog: the server's blogs database is newer than the phone's
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(AccountSync.CheckIn("Bosque Camp"), "back", "wait 21",
				"answer OK", "back", "tap Settings", "tap Synchronize"));
			var nag = AccountSync.After(shown, "wait 21");
			Assert.Contains("== Main Menu ==", nag);
			Assert.Contains(">> alert:  - You need to login so we can synchronize your data with the server.  Would you like to login now?", nag);
			Assert.Contains("== Login ==", AccountSync.After(shown, "answer OK"));
			var screen = Harness.LastScreen(shown);
			Assert.Contains("Database is up to date", screen);
			Assert.Contains("User not logged in", screen);
			Assert.Contains("Check-Ins: 1", screen);
		}
	}
}
