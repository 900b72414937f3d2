/*
 * Runs the app end to end for contributions: check-ins, photos, the new-place wizard, check-in
 * history, place corrections and problem reports. Each test gets a fresh HOME from
 * Harness.NewHome, runs a script of commands through Harness.Device against the shared
 * ServerFixture, and searches the returned screen text. It then opens the app's SQLite database
 * and files under that HOME to check what was stored. The Phone helpers build and seed local rows
 * before the app starts and read rows back after it. They also make noise JPEGs for the photo
 * steps and count how often a message appeared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;
using zalraRen.Core;

namespace zalraRen.Tests
{
	/// <summary>What the phone keeps: its local database and files under HOME (issue 9: contributing).</summary>
	static class Phone
	{
		/// <summary>
		/// At well over 40 characters it passes the comment minimum, while the "Too short" entries
		/// in the scripts are rejected.
		/// </summary>
		public const string Comment = "A lovely shady campground with clean water and friendly staff";

		static string Db(string home) { return Path.Combine(home, "local_database.sqlite3"); }

		/// <summary>
		/// The database is opened read-only without the Create flag, so reading fails if the app
		/// never made the file and cannot change its rows. The false argument matches Seed, so
		/// DateTime columns are read the same way they were written.
		/// </summary>
		public static List<T> Saved<T>(string home) where T : new()
		{
			using (var db = new SQLiteConnection(Db(home), SQLiteOpenFlags.ReadOnly, false))
				return db.Table<T>().ToList();
		}

		/// <summary>Rows put into the phone's local database before the app starts, as the app stores them.</summary>
		public static void Seed(string home, params object[] rows)
		{
			// Create lets seeding run on a fresh HOME before the app has made the file. Only these
			// two tables are made here, matching the LocalPlace and LocalCheckIn rows the tests
			// pass in. InsertAll puts each row into the table of its runtime type.
			using (var db = new SQLiteConnection(Db(home), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false)) {
				db.CreateTable<LocalPlace>();
				db.CreateTable<LocalCheckIn>();
				db.InsertAll(rows);
			}
		}

		public static LocalPlace Place(string name)
		{
			// The properties are JSON in UTF-8, with Comment as the description and a fixed
			// country, verification date, business state and showers value.
			var properties = "{\"name\": \"" + name + "\", \"description\": \"" + Comment + "\", \"country\": \"MEX\", " +
				"\"date_verified\": \"2026-01-02 00:00:00\", \"open_for_business\": \"open_yes\", \"showers\": \"unknown\"}";
			// Each call gets a new ClientGuid so that CheckIn can tie rows to it. Category 2 is
			// the same id the wizard test stores for Wild Camping.
			return new LocalPlace { ClientGuid = Guid.NewGuid(), PlaceCategoryId = 2, Latitude = 19.44, Longitude = -99.12,
				PropertiesBlob = Encoding.UTF8.GetBytes(properties) };
		}

		public static LocalCheckIn CheckIn(int serverPlaceId, Guid placeGuid, int daysAgo)
		{
			// A local place is referenced by serverPlaceId 0 plus its guid; a server place uses
			// its id with Guid.Empty. When is midnight daysAgo days before today, so larger values
			// sort as older.
			return new LocalCheckIn { ClientGuid = Guid.NewGuid(), ServerPlaceId = serverPlaceId, LocalPlaceGuid = placeGuid,
				When = DateTime.Today.AddDays(-daysAgo), Comment = Comment, Latitude = 19.43, Longitude = -99.13 };
		}

		/// <summary>A JPEG of noise (it hardly compresses) in the phone's HOME.</summary>
		public static string Photo(string home, int width, int height)
		{
			// The width is part of the name, so two photos of different widths in one HOME don't
			// overwrite each other.
			var path = Path.Combine(home, "photo" + width + ".jpg");
			using (var image = new Bitmap(width, height, PixelFormat.Format24bppRgb)) {
				var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, image.PixelFormat);
				// Stride times height covers every row, including its padding, so the whole locked
				// buffer is filled. Seed 9 gives the same noise on every run.
				var noise = new byte[data.Stride * height];
				new Random(9).NextBytes(noise);
				Marshal.Copy(noise, 0, data.Scan0, noise.Length);
				// The pixels are unlocked before Save so the copied bytes are in the bitmap when
				// it is encoded.
				image.UnlockBits(data);
				image.Save(path, ImageFormat.Jpeg);
			}
			return path;
		}

		/// <summary>
		/// Escape makes text like "right now?" match literally, and the result counts
		/// non-overlapping occurrences.
		/// </summary>
		public static int Count(string shown, string text) { return Regex.Matches(shown, Regex.Escape(text)).Count; }
	}

	/// <summary>
	/// The class fixture shares one ServerFixture among all tests in the class, while each test
	/// uses its own HOME.
	/// </summary>
	public class CheckInTests : IClassFixture<ServerFixture>
	{
		readonly ServerFixture server;
		public CheckInTests(ServerFixture server) { this.server = server; }

		[Fact]
		public void J7_CheckInFromTheListSavesAnUnsynchronizedCheckInThenOffersCorrections()
		{
			var home = Harness.NewHome();
			// The first comment is refused with a warning that OK dismisses. The full comment is
			// then typed, the rating is set and the check-in is submitted.
			var shown = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Bosque Camp",
				"type 12 Too short", "tap Check-In", "answer OK", "type 12 " + Phone.Comment, "tap 16 0.9", "tap Check-In", "answer Continue");
			Assert.Contains("Please enter a comment with at least 40 characters", shown);
			var last = Harness.LastScreen(shown);
			Assert.Contains("== Place Corrections ==", last);
			Assert.Contains("Help us improve our place database!", last);
			// Single also proves the refused first attempt saved no row.
			var checkIn = Assert.Single(Phone.Saved<LocalCheckIn>(home));
			Assert.Equal(Phone.Comment, checkIn.Comment);
			Assert.Equal(101, checkIn.ServerPlaceId);
			// Floats are compared to 3 decimal places.
			Assert.Equal(0.9f, checkIn.UserRating, 3);
			// Only the date is compared, since a check-in for today may carry the time it was
			// made.
			Assert.Equal(DateTime.Today, checkIn.When.Date);
			Assert.False(checkIn.SynchronizedToServer);
		}

		[Fact]
		public void J7_ReportAProblemOffersACheckInWhichWaitsForGPSAndTheDatePageAsksWhereOnlyForToday()
		{
			var home = Harness.NewHome();
			// Computed once so the typed date and the asserted When are the same value.
			var yesterday = DateTime.Today.AddDays(-1);
			var shown = Harness.Device(home, server.Url, "tap List", "answer Allow", "tap Casa Verde Hostel Garden",
				"tap Report a Problem", "answer OK", "tap The details, description or amenities are wrong", "answer OK",
				"type 12 Checked in from the report page, the garden still takes vans", "tap Check-In", "answer Wait for GPS",
				"gps 19.4381 -99.1271 2240 4", "tap Check-In", "answer OK", "back",
				"tap List", "tap Bosque Camp", "tap Check-In Here", "tap Check-In", "answer No",
				"type 12 " + Phone.Comment, "tap Check-In", "answer OK", "back",
				"tap List", "tap Bosque Camp", "tap Check-In Here", "date 2 " + yesterday.ToString("yyyy-MM-dd"), "tap Check-In",
				"type 12 Came back the next day and it was still a lovely place", "tap Check-In");
			Assert.Contains("Would you like to check-in now?", shown);
			// Three check-ins are made, but the GPS wait and the where-are-you question each
			// appear once. The second check-in answers No, and the yesterday check-in is never
			// asked.
			Assert.Equal(1, Phone.Count(shown, "GPS lock hasn't been acquired yet"));
			Assert.Equal(1, Phone.Count(shown, "Are you at this location right now?"));
			Assert.Contains("Thank You! - Thanks for sharing checking in!", Harness.LastScreen(shown));
			// Ordering by ClientId puts the rows in the order they were saved: report page (102),
			// then two at Bosque Camp (101).
			var checkIns = Phone.Saved<LocalCheckIn>(home).OrderBy(c => c.ClientId).ToList();
			Assert.Equal(new[] { 102, 101, 101 }, checkIns.Select(c => c.ServerPlaceId));
			Assert.Equal(19.4381, checkIns[0].Latitude, 4);  // the fix it waited for
			Assert.Equal(19.426, checkIns[1].Latitude, 4);   // not there now: pinned to the place
			// Exact equality: a check-in dated through the date field keeps midnight of that day.
			Assert.Equal(yesterday, checkIns[2].When);
		}

		[Fact]
		public void J8_PhotosAreAskedForScaledKeptWithThumbnailsAndAnUnsavedOneDeleted()
		{
			var home = Harness.NewHome();
			// The photo is 3600x2700 of noise, so the scaled copy stays large and the halving step
			// in the app is reached.
			var photo = Phone.Photo(home, 3600, 2700);
			// The library is denied twice and the camera once before both are allowed. Each
			// allowed source adds this photo, and one of the two is then deleted with YES.
			var shown = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Bosque Camp",
				"tap Add Photo From Media Library", "answer Deny", "answer OK", "answer Deny", "answer OK",
				"tap Take Photo", "answer Deny", "answer OK",
				"tap Add Photo From Media Library", "answer OK", "answer Allow", "photo " + photo,
				"tap Take Photo", "answer OK", "answer Allow", "photo " + photo,
				"tap 17", "answer YES", "type 12 " + Phone.Comment, "tap Check-In", "answer Continue");
			Assert.Contains("We can't add photos with permission to your photo library.", shown);
			Assert.Contains("We can't take photos with permission to your camera.", shown);
			Assert.Contains("Would you like to delete this image?", shown);
			// Two photos were added and one was deleted, so exactly one image row and one data row
			// remain. They are linked to the check-in by guid and to each other by ClientId.
			var image = Assert.Single(Phone.Saved<LocalImage>(home));
			var data = Assert.Single(Phone.Saved<LocalImageData>(home));
			Assert.Equal(Assert.Single(Phone.Saved<LocalCheckIn>(home)).ClientGuid, image.CheckInGuid);
			Assert.Equal(data.ClientId, image.ImageDataId);
			// The plugin gives 1800x1350 (Medium); over four times the 256 KB aimed at, it is halved.
			using (var saved = Image.FromFile(Path.Combine(home, "images", data.ClientGuid + ".jpg")))
				Assert.Equal(new Size(900, 675), saved.Size);
			// The thumbnail sits beside the image under images, named by the same data guid with a
			// _thumbnail suffix.
			using (var thumbnail = Image.FromFile(Path.Combine(home, "images", data.ClientGuid + "_thumbnail.jpg")))
				Assert.True(thumbnail.Width <= 256 && thumbnail.Width >= 128, "thumbnail " + thumbnail.Size);
			// The library's picture stays on the phone; the camera's own file goes once scaled.
			Assert.Single(Directory.GetFiles(Path.Combine(home, "sdcard"), "*.jpg", SearchOption.AllDirectories));
		}

		[Fact]
		public void CommentsAreMeasuredWithoutTheirSurroundingSpaces()
		{
			// Trimmed, the first string is 39 characters, so it fails the 40 minimum. The second
			// trims to exactly 40 and passes.
			Assert.False(StringUtil.IsValidString("  " + new string('a', 39) + "   ", 40));
			Assert.True(StringUtil.IsValidString(" " + new string('a', 40), 40));
		}
	}

	public class NewPlaceTests : IClassFixture<ServerFixture>
	{
		readonly ServerFixture server;
		public NewPlaceTests(ServerFixture server) { this.server = server; }

		/// <summary>
		/// Over 40 characters, so it passes the description minimum. The wizard also stores it as
		/// the new check-in's comment, as asserted below.
		/// </summary>
		const string Description = "A quiet level pullout above the valley with room for two vans";

		[Fact]
		public void J9_TheWizardWithItsWarningAndCountryPagesSavesTheNewPlaceAndItsCheckIn()
		{
			var home = Harness.NewHome();
			// Wild Camping brings up the warning page, the country is picked from North America,
			// Hot sets showers, and one photo and a 0.7 rating are added before Save.
			var shown = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Add New Place", "answer NO",
				"tap Next", "tap Use these coordinates", "answer Continue", "tap Wild Camping", "tap Next",
				"type 2 Hilltop Pullout", "tap Next", "type 2 " + Description, "tap Next",
				"tap 2", "tap North America", "tap Canada", "tap Next", "tap Hot",
				"tap Take Photo", "answer Allow", "photo " + Phone.Photo(home, 320, 240), "tap Next", "tap 2 0.7", "tap Next",
				"answer OK", "tap Save");
			Assert.Contains("Only add wild camping spots where you have stayed yourself", shown);
			Assert.Contains("Thanks for sharing this place!", Harness.LastScreen(shown));
			var place = Assert.Single(Phone.Saved<LocalPlace>(home));
			Assert.Equal("Hilltop Pullout", place.Name);
			Assert.Equal(Description, place.Description);
			// Properties holds the JSON fields: Canada is stored as CAN and Hot as showers_hot.
			Assert.Equal("CAN", (string)place.Properties["country"]);
			Assert.Equal("showers_hot", (string)place.Properties["showers"]);
			Assert.Equal(2, place.PlaceCategoryId);
			Assert.False(place.SynchronizedToServer);
			var checkIn = Assert.Single(Phone.Saved<LocalCheckIn>(home));
			Assert.Equal(place.ClientGuid, checkIn.LocalPlaceGuid);
			Assert.Equal(Description, checkIn.Comment);
			Assert.Equal(0.7f, checkIn.UserRating, 3);
			Assert.Equal(checkIn.ClientGuid, Assert.Single(Phone.Saved<LocalImage>(home)).CheckInGuid);
			// After a save the draft file is gone, so the draft is not offered again.
			Assert.False(File.Exists(Path.Combine(home, ".local", "share", "new_place_tmp", "new_place.json")));
			// The chosen country is also kept in preferences.
			Assert.Contains("\"country\": \"CAN\"", File.ReadAllText(Path.Combine(home, "preferences.json")));
		}

		[Fact]
		public void J9_StepsAndSummaryCheckTheirInputsAndTheDraftIsOfferedAgain()
		{
			var home = Harness.NewHome();
			// Short names and descriptions are refused on the steps and again on the summary page.
			// The run then reopens the wizard twice: YES resumes the draft, while NO drops it and
			// starts a new place that stops at the Country step.
			var shown = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Add New Place", "answer YES",
				"tap Next", "toggle 9", "tap Use these coordinates", "tap Campground",
				"type 2 Ri", "tap Next", "answer OK", "type 2 Riverside Field", "tap Next",
				"type 2 Too short", "tap Next", "answer OK", "type 2 " + Description, "tap Next",
				"tap Next", "tap Next", "tap Unknown", "tap No Wi-Fi", "tap Next", "tap Next", "answer OK",
				"type 10 Ri", "tap Save", "answer OK", "type 10 Riverside Field", "type 11 Too short", "tap Save", "answer OK",
				"back", "tap Check-in", "tap Add New Place", "answer YES", "back",
				"tap Check-in", "tap Add New Place", "answer NO", "answer YES", "tap Next", "toggle 9", "tap Use these coordinates",
				"tap Other", "type 2 Ridge Water Tap", "tap Next", "type 2 " + Description, "tap Next");  // left at the Country step
			// This second run on the same HOME resumes the stored draft and tries to Save before a
			// country was picked.
			var beforeCountry = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Add New Place", "answer YES", "tap Save");
			Assert.Contains("Please enter a value with at least 3 characters", shown);
			Assert.Contains("Please enter a value with at least 40 characters", shown);
			Assert.Contains("== Date Verified ==", shown);  // asked for: the location was not from GPS
			Assert.Contains("Please enter a name with at least 3 characters", shown);
			Assert.Contains("Please enter a description with at least 40 characters", shown);
			Assert.Equal(2, Phone.Count(shown, "Do you want to continue to add 'Riverside Field'?"));
			// The text from the first offer to continue on, where the resumed editor shows the
			// draft.
			var resumed = shown.Substring(shown.IndexOf("Do you want to continue", StringComparison.Ordinal));
			Assert.Contains("editor \"Too short\"", resumed);  // the draft as it was left
			Assert.Equal(2, Phone.Count(shown, "Are you at this place right now?"));  // NO dropped the draft
			Assert.Contains("Do you want to continue to add 'Ridge Water Tap'?", beforeCountry);
			Assert.Contains("label \"Country: \" (tap)", Harness.LastScreen(beforeCountry));
			Assert.Contains("Please select a Country.", Harness.LastScreen(beforeCountry));
			// No save got through, so the database has no place.
			Assert.Empty(Phone.Saved<LocalPlace>(home));
		}
	}

	public class HistoryAndCorrectionsTests : IClassFixture<ServerFixture>
	{
		readonly ServerFixture server;
		public HistoryAndCorrectionsTests(ServerFixture server) { this.server = server; }

		[Fact]
		public void J10_ACheckInIsEditedSavedAndDeletedFromTheHistory()
		{
			var home = Harness.NewHome();
			// The date is three days back, formatted as the date command takes it and as the
			// reopened screen shows it.
			var day = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd");
			var shown = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Bosque Camp",
				"type 12 " + Phone.Comment, "tap Check-In", "answer Continue", "answer OK", "back",
				"tap Check-in history", "tap Bosque Camp", "type 9 Too short", "tap Save", "answer OK",
				"type 9 Edited: quiet pitches under old trees and hot showers all day", "date 11 " + day, "tap 13 1.0", "tap Save",
				"tap Bosque Camp", "back", "hold 1 Delete", "answer OK");
			Assert.Contains("Please enter a comment with at least 40 characters", shown);
			// LastIndexOf takes the final reopen, after the edit was saved.
			var reopened = shown.Substring(shown.LastIndexOf("> tap Bosque Camp", StringComparison.Ordinal));
			Assert.Contains("editor \"Edited: quiet pitches under old trees and hot showers all day\"", reopened);
			Assert.Contains("date " + day, reopened);
			// The rating set to 1.0 is shown as 5 stars.
			Assert.Contains("rating 5 stars", reopened);
			Assert.Contains("Are you sure you want to delete the check-in to 'Bosque Camp'?", shown);
			Assert.DoesNotContain("row Bosque Camp", Harness.LastScreen(shown));
			Assert.Empty(Phone.Saved<LocalCheckIn>(home));
		}

		[Fact]
		public void J10_LoadMoreShowsTheNextPageAndDeletingTakesAPlaceOnlyWithItsLastCheckIn()
		{
			var home = Harness.NewHome();
			var quarry = Phone.Place("Quarry Camp");
			var orchard = Phone.Place("Orchard Stop");
			// Orchard Stop has one check-in (today) and Quarry Camp has two (days 1 and 2).
			// Sixteen more check-ins at Bosque Camp cover days 3 to 18, making 21 seeded check-ins
			// with the two below.
			var rows = new List<object> { quarry, orchard, Phone.CheckIn(0, orchard.ClientGuid, 0),
				Phone.CheckIn(0, quarry.ClientGuid, 1), Phone.CheckIn(0, quarry.ClientGuid, 2) };
			for (int day = 3; day < 19; day++) rows.Add(Phone.CheckIn(101, Guid.Empty, day));
			rows.Add(Phone.CheckIn(999, Guid.Empty, 19));   // its place is nowhere: the row is left out, the page still counts as full
			// The oldest row, at Lakeside Lot, is expected only after Load More.
			rows.Add(Phone.CheckIn(104, Guid.Empty, 20));
			Phone.Seed(home, rows.ToArray());
			var shown = Harness.Device(home, server.Url, "tap Check-in history", "tap Load More",
				"hold 1 Delete", "answer OK", "hold 1 Delete", "answer OK");
			var firstPage = shown.Substring(0, shown.IndexOf("> tap Load More", StringComparison.Ordinal));
			Assert.Contains("[19] row Bosque Camp", firstPage);
			Assert.DoesNotContain("Lakeside Lot", firstPage);
			var last = Harness.LastScreen(shown);
			Assert.Contains("[18] row Lakeside Lot", last);
			// Orchard Stop loses its place with its last check-in. Quarry Camp keeps its place
			// because the day-2 check-in remains, and 21 minus 2 leaves 19 rows.
			Assert.DoesNotContain("Orchard Stop", last);
			Assert.Equal("Quarry Camp", Assert.Single(Phone.Saved<LocalPlace>(home)).Name);
			Assert.Equal(19, Phone.Saved<LocalCheckIn>(home).Count);
		}

		[Fact]
		public void J11_ACorrectionToAServerPlaceIsSavedAndShownWithThePlace()
		{
			var home = Harness.NewHome();
			var shown = Harness.Device(home, server.Url, "tap Check-in", "answer Allow", "tap Bosque Camp",
				"type 12 " + Phone.Comment, "tap Check-In", "answer Continue", "answer OK",
				"pick 8 Other", "type 10 Bosque Camp Norte", "pick 19 No Wi-Fi", "tap Save Corrections", "answer OK",
				"tap List", "tap Bosque Camp");
			Assert.Contains("Thanks for correcting this place!", shown);
			var place = Harness.LastScreen(shown);
			// The corrected name is followed directly by the new category label.
			Assert.Contains("label \"Bosque Camp Norte\"\n[3] label \"Other\"", place);
			Assert.Contains("amenity_icons/small/wifi_no.png", place);
			var correction = Assert.Single(Phone.Saved<LocalPlaceCorrection>(home));
			Assert.Equal(101, correction.ServerPlaceId);
			Assert.Equal(Assert.Single(Phone.Saved<LocalCheckIn>(home)).ClientGuid, correction.CheckInGuid);
			Assert.False(correction.SynchronizedToServer);
			// Each correction is flattened to identifier:old>new for matching.
			var changes = correction.Corrections.Select(c => c.Identifier + ":" + c.OldValue + ">" + c.NewValue).ToList();
			// Clearing showers gives an empty new value, so the entry ends in ">".
			foreach (var change in new[] { "category:campground>other", "name:Bosque Camp>Bosque Camp Norte", "showers:showers_hot>", "wifi:wifi_yes>wifi_no" })
				Assert.Contains(change, changes);
		}

		[Fact]
		public void J11_ALocalPlaceIsCorrectedInPlaceAndAnUnchangedPlaceGetsNoCorrection()
		{
			var home = Harness.NewHome();
			var quarry = Phone.Place("Quarry Camp");
			// Quarry Camp is a local place with one check-in. A second check-in at server place
			// 102 puts Casa Verde in the history too.
			Phone.Seed(home, quarry, Phone.CheckIn(0, quarry.ClientGuid, 1), Phone.CheckIn(102, Guid.Empty, 2));
			var shown = Harness.Device(home, server.Url, "tap Check-in history", "tap Quarry Camp", "tap 7",
				"tap Make a Correction", "type 10 Quarry Camp North", "tap Save Corrections", "back", "back", "back",
				"tap List", "answer Allow", "tap Casa Verde Hostel Garden", "tap Report a Problem", "answer OK",
				"tap The details, description or amenities are wrong", "tap Save Corrections");
			var localCorrections = shown.Substring(shown.IndexOf("> tap Make a Correction", StringComparison.Ordinal));
			// The slice runs from opening the correction page up to the first typing, where no
			// editor may appear.
			localCorrections = localCorrections.Substring(0, localCorrections.IndexOf("> type 10", StringComparison.Ordinal));
			Assert.DoesNotContain("editor", localCorrections);  // a place made here keeps its description
			// Saving the server place's corrections with nothing changed leaves the page open and
			// shows no thanks.
			Assert.Contains("== Place Corrections ==", shown.Substring(shown.LastIndexOf("> tap The details", StringComparison.Ordinal)));
			Assert.DoesNotContain("Thanks for correcting", shown);
			var place = Assert.Single(Phone.Saved<LocalPlace>(home));
			Assert.Equal("Quarry Camp North", place.Name);
			Assert.False(place.SynchronizedToServer);
			// A local place is changed in its own row, so neither edit makes a correction row.
			Assert.Empty(Phone.Saved<LocalPlaceCorrection>(home));
		}
	}

	public class ReportProblemTests : IClassFixture<ServerFixture>
	{
		readonly ServerFixture server;
		public ReportProblemTests(ServerFixture server) { this.server = server; }

		static IEnumerable<string> Report(string option, params string[] then)
		{
			// Each report opens the page and confirms with OK, then picks the option and runs the
			// given steps. A last OK dismisses the thank-you message.
			return new[] { "tap Report a Problem", "answer OK", "tap " + option }.Concat(then).Concat(new[] { "answer OK" });
		}

		[Fact]
		public void J12_EachOptionSavesItsIssueAndThanks()
		{
			var home = Harness.NewHome();
			const string closed = "This place is closed or doesn't exist", moved = "This place is in the wrong location";
			var commands = new[] { "tap List", "answer Allow", "tap Casa Verde Hostel Garden" }
				.Concat(Report(closed, "tap This place is permanently closed.", "answer SUBMIT"))
				.Concat(Report(closed, "tap I tried to visit this place but couldn't find it.", "answer SUBMIT"))
				.Concat(Report(closed, "tap Other", "type 2 Gate locked, sign says closed", "tap Submit"))
				.Concat(Report(moved, "tap I'm at this place right now and have correct GPS coordinates on my device",
					"gps 19.44 -99.13 2250 5", "tap Submit"))
				.Concat(Report(moved, "tap I'm NOT at this place right now, but I know the correct GPS coordinates", "tap Submit"))
				.Concat(Report(moved, "tap I visited this place but don't have the correct GPS coordinates for it",
					"type 2 North of the plaza", "tap Submit"))
				.Concat(Report(moved, "tap I couldn't find this place", "answer SUBMIT"))
				.Concat(Report("This place is a duplicate", "tap Bosque Camp", "answer OK"))
				.Concat(Report("Something else...", "type 2 Parking costs extra now", "tap Submit"));
			// All nine reports run in one session on Casa Verde Hostel Garden.
			var shown = Harness.Device(home, server.Url, commands.ToArray());
			Assert.Equal(9, Phone.Count(shown, "Thank you for your report!"));
			Assert.Contains("== Place Details ==", Harness.LastScreen(shown));
			var issues = Phone.Saved<LocalIssue>(home).OrderBy(i => i.ClientId).ToList();
			Assert.Equal(new[] {
				"place_closed reason_closed_permanently ", "place_closed reason_could_not_find ",
				"place_closed reason_other Gate locked, sign says closed",
				"place_wrong_location reason_location_wrong 19.44,-99.13", "place_wrong_location reason_location_wrong 19.438,-99.127",
				"place_wrong_location reason_location_unknown North of the plaza", "place_closed reason_could_not_find ",
				"place_duplicate  101", "place_other  Parking costs extra now" },
				issues.Select(i => i.IssueType + " " + i.Reason + " " + i.Comment
					+ (i.Latitude != 0 ? i.Latitude + "," + i.Longitude : "") + (i.ServerDuplicatePlaceId != 0 ? "" + i.ServerDuplicatePlaceId : "")));
			// Every issue names place 102 and is still unsynchronized.
			Assert.All(issues, i => Assert.True(i.ServerPlaceId == 102 && !i.SynchronizedToServer));
		}
	}
}
