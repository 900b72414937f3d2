/*
 * Drives the app on the device stub through place-finding journeys and checks what it showed. Each
 * test starts a fresh HOME, feeds commands through Harness.Device to the class's shared test
 * server or to none, and reads the output after the n-th command with Harness.Screen. Screen
 * indexes count commands from 1, so adding or removing a command moves every later index in that
 * test. Tests that put OpenBosqueCamp first through Harness.Steps count their own commands from 5.
 */
using System;
using System.IO;
using Xunit;

namespace zalraRen.Tests
{
	/// <summary>Finding places: the map, the category filter, place details, the nearby list, external maps, share and manual location.</summary>
	public class FindingPlacesTests : IClassFixture<ServerFixture>
	{
		readonly string server;

		public FindingPlacesTests(ServerFixture fixture) { server = fixture.Url; }

		/// <summary>
		/// The first tap on the marker opens its info window (screen 3), and the second opens Place
		/// Details (screen 4).
		/// </summary>
		static readonly string[] OpenBosqueCamp = { "tap Map", "answer Allow", "tap Bosque Camp", "tap Bosque Camp" };

		[Fact]
		public void J1_TheMapShowsThePlacesInViewAndAMarkersInfoWindowOpensThePlace()
		{
			var shown = Harness.Device(Harness.NewHome(), server, OpenBosqueCamp);
			// Retiro Campground lies thousands of kilometres away (see J4), so its absence shows
			// that only places in view get markers.
			var map = Harness.Screen(shown, 2);
			foreach (var name in new[] { "Bosque Camp", "Casa Verde Hostel Garden", "Old Market Camp", "Lakeside Lot" })
				Assert.Contains("marker \"" + name + "\"", map);
			Assert.DoesNotContain("Retiro Campground", map);
			Assert.DoesNotContain("PLACE FILTER APPLIED", map);
			Assert.Contains("marker \"Bosque Camp\" (info window open)", Harness.Screen(shown, 3));
			Assert.Contains("== Place Details ==\n[1] image place_category_icons/medium/campground.png\n[2] label \"Bosque Camp\"", Harness.Screen(shown, 4));
		}

		[Fact]
		public void J1_ZoomedOutTheMapDropsItsMarkersAndWithoutTheServerItSaysNoInternet()
		{
			// Screen 3 follows zoom 5, too far out for markers, and screen 4 follows zoom 8, which
			// brings them back. The no-internet label appears only after wait 11, on screen 5.
			var shown = Harness.Device(Harness.NewHome(), null, "tap Map", "answer Allow", "zoom 5", "zoom 8", "wait 11");
			Assert.Contains("label \"Zoom in to view places\"", Harness.Screen(shown, 3));
			Assert.DoesNotContain("marker", Harness.Screen(shown, 3));
			Assert.Contains("marker \"Lakeside Lot\"", Harness.Screen(shown, 4));
			Assert.DoesNotContain("Zoom in to view places", Harness.Screen(shown, 4));
			Assert.DoesNotContain("NO INTERNET", Harness.Screen(shown, 4));
			Assert.Contains("label \"NO INTERNET - MAP MAY NOT LOAD\"", Harness.Screen(shown, 5));
		}

		[Fact]
		public void J2_TheCategoryFilterIsKeptInThePreferencesAndTheListAndTheMapObeyIt()
		{
			var home = Harness.NewHome();
			// Commands 3 to 7 turn all three categories off, so the list on screen 7 finds
			// nothing. Commands 8 to 11 turn Campground and Other back on, and both the list
			// (screen 11) and the map (screen 13) must obey that.
			var shown = Harness.Device(home, server, "tap List", "answer Allow",
				"tap Filter", "toggle 1", "toggle 2", "toggle 3", "back",
				"tap Filter", "toggle 1", "toggle 3", "back", "back", "tap Map");
			Assert.Contains("row Campground: on\n[2] row Wild Camping: on\n[3] row Other: on", Harness.Screen(shown, 3));
			Assert.Contains("row (none) / \"No Places Found\"", Harness.Screen(shown, 7));
			Assert.Contains("row Campground: off\n[2] row Wild Camping: off\n[3] row Other: off", Harness.Screen(shown, 8));
			foreach (var screen in new[] { Harness.Screen(shown, 11), Harness.Screen(shown, 13) }) {
				Assert.Contains("\"Bosque Camp\"", screen);
				Assert.Contains("\"Casa Verde Hostel Garden\"", screen);
				Assert.DoesNotContain("Lakeside Lot", screen);
				Assert.Contains("label \"PLACE FILTER APPLIED\"", screen);
			}
			var preferences = Path.Combine(home, "preferences.json");
			Assert.Contains("\"place_category_filter\": [1, 3]", File.ReadAllText(preferences));
			// Wild Camping comes as a new category: the filter takes it in, and keeps it after the app stops.
			File.WriteAllText(preferences, File.ReadAllText(preferences).Replace("\"known_place_category_ids\": [1, 2, 3]", "\"known_place_category_ids\": [1, 3]"));
			// The second run reuses the edited home. The new id is added after the ones already
			// kept, so the stored order is [1, 3, 2] and not sorted.
			Harness.Device(home, server, "tap List", "answer Allow");
			Assert.Contains("\"place_category_filter\": [1, 3, 2]", File.ReadAllText(preferences));
		}

		[Fact]
		public void J3_PlaceDetailsShowEveryLineAndTheirActionsWork()
		{
			// Commands 5 to 8 tap the GPS line four times, cycling it through four formats and
			// back to signed decimal. Command 9 taps the altitude and 10 copies the coordinates.
			// The rest open the website, the contributor blog, the shower icon, the photos, the
			// report page and the check-in page in that order.
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(OpenBosqueCamp,
				"tap 5", "tap 5", "tap 5", "tap 5", "tap 6", "tap Copy Coordinates", "answer OK",
				"tap 10", "tap 7", "answer OK", "tap 12", "answer OK", "tap 9", "back",
				"tap Report a Problem", "answer OK", "back", "tap Check-In Here"));
			var place = Harness.Screen(shown, 4);
			foreach (var line in new[] { "label \"Campground\"", "label \"Open: YES\"", "label \"GPS: 19.42600, -99.14000\" (tap)",
				"label \"Altitude: 2,240 m\" (tap)", "label \"Contributed By: Slow Road Travels\" (tap)",
				"label \"Distance: 1.0 km\nLast Visited: 08/02/2023\nDescription:\nShady campground", "button \"View 2 Photos (Requires Internet)\"",
				"[10] label \"Place Website: http://www.bosquecamp.example\" (tap)", "[12] image amenity_icons/small/showers_yes.png (tap)",
				"label \"HOT\" (tap)", "image amenity_icons/small/wifi_yes.png (tap)",
				"label \"Two Wheels South - 08/02/2023\nFriendly hosts", "\n\nSlow Road Travels - 05/14/2023\nShady pitches" })
				Assert.Contains(line, place);
			Assert.DoesNotContain("Make a Correction", place);
			Assert.Contains("label \"GPS: N 19.42600, W 99.14000\" (tap)", Harness.Screen(shown, 5));
			Assert.Contains("shown: clipboard: N 19.42600, W 99.14000", Harness.Screen(shown, 5));
			// 0.426 × 60 = 25.56 minutes gives 19°25.560', and 0.56 × 60 = 33.60 seconds. For
			// longitude, 0.14 × 60 = 8.4 minutes and 0.4 × 60 = 24 seconds.
			Assert.Contains("label \"GPS: N 19°25.560', W 99°8.400'\" (tap)", Harness.Screen(shown, 6));
			Assert.Contains("label \"GPS: N 19°25'33.60\", W 99°8'24.00\"\" (tap)", Harness.Screen(shown, 7));
			Assert.Contains("label \"GPS: 19.42600, -99.14000\" (tap)", Harness.Screen(shown, 8));
			// 2,240 m × 3.28084 ≈ 7,349 ft.
			Assert.Contains("label \"Altitude: 7,349 ft\" (tap)", Harness.Screen(shown, 9));
			Assert.Contains("shown: clipboard: 19.42600, -99.14000\n", Harness.Screen(shown, 10));
			Assert.Contains(">> alert:  - The location has been copied to the clipboard!", Harness.Screen(shown, 10));
			Assert.Contains("shown: open http://www.bosquecamp.example/", Harness.Screen(shown, 12));
			Assert.Contains(">> alert:  - Would you like to visit this blog (requires internet)?", Harness.Screen(shown, 13));
			Assert.Contains("shown: open https://slowroad.example/", Harness.Screen(shown, 14));
			Assert.Contains(">> alert: Showers - There are hot showers.", Harness.Screen(shown, 15));
			Assert.Contains("== Photos ==\n[1] web " + server + "/places/101/show_photos", Harness.Screen(shown, 17));
			Assert.Contains(">> alert: Report A Problem - Would you like to report a problem with this place?", Harness.Screen(shown, 19));
			Assert.Contains("== Report a Problem ==", Harness.Screen(shown, 20));
			Assert.Contains("== Check-In ==\n[1] label \"When did you visit this place?\"", Harness.Screen(shown, 22));
		}

		[Fact]
		public void J3_APlaceMadeHereIsOnTheMapCreditsYouWarnsOfABadWebsiteAndSharesTheLastCheckInsPhotos()
		{
			// Builds a new place at 19.44, -99.12 in category Other, with a photo and a website
			// containing a space. Screen 24 shows it on the map, 26 opens its details, and 36
			// opens Old Market Camp, which is marked closed.
			var shown = Harness.Device(Harness.NewHome(), server, "tap Check-in", "answer Allow", "tap Add New Place", "answer YES", "tap Next",
				"gps 19.44 -99.12 2240 5", "tap Use these coordinates", "tap Other", "type 2 Taller Azul", "tap Next",
				"type 2 A workshop yard where travellers may park overnight and fix their vans.", "tap Next", "tap Next", "tap Unknown",
				"tap Add Photo From Media Library", "answer Allow", "photo " + Path.Combine(Harness.Dir, "Assets", "GearsIcon.png"),
				"tap Next", "tap Next", "answer OK", "type 17 bad url.example", "tap Save", "answer OK",
				"tap Map", "tap Taller Azul", "tap Taller Azul", "tap Contributed By: You (thanks!)", "answer OK",
				"tap Place Website: http://bad url.example", "answer OK", "tap Share", "tap Make a Correction", "back", "back", "tap Old Market Camp", "tap Old Market Camp");
			Assert.Contains("marker \"Taller Azul\"", Harness.Screen(shown, 24));
			Assert.Contains("marker \"Lakeside Lot\"", Harness.Screen(shown, 24));
			Assert.Contains("label \"Place Website: http://bad url.example\" (tap)\n[10] label \"Amenities:\"\n" +
				"[11] label \"We have no information about the amenities at this place.\"", Harness.Screen(shown, 26));
			Assert.Contains(">> alert:  - When other overlander's look at this place, this will show that you were the contributor", Harness.Screen(shown, 27));
			Assert.Contains("shown: clipboard: http://bad url.example\n", Harness.Screen(shown, 29));
			// The website with a space is not opened. It goes to the clipboard and an alert warns
			// that it may be bad.
			Assert.Contains(">> alert: Oops... - It looks like the place website URL might be bad.", Harness.Screen(shown, 29));
			var mail = Harness.Screen(shown, 31);
			Assert.Contains("shown: mail (text/html)\nTo: \nSubject: Taller Azul\n", mail);
			// The photo added in the wizard becomes the attachment, and any folders before /sdcard
			// are matched by the pattern.
			Assert.Matches(@"\nAttachment: \S+/sdcard/Image_1\.png\n", mail);
			Assert.Contains("== Place Corrections ==", Harness.Screen(shown, 32));
			var closed = Harness.Screen(shown, 36);
			Assert.Contains("label \"This place has been marked as closed!\"", closed);
			Assert.Contains("image amenity_icons/small/amenity_slideout_2x.png (tap)\n[12] label \"COLD ONLY\" (tap)\n[13] image amenity_icons/small/wifi_unknown.png", closed);
			Assert.DoesNotContain("Place Website", closed);
			Assert.DoesNotContain("Make a Correction", closed);
		}

		[Fact]
		public void J4_TheNearbyListGrowsItsRadiusLoadsMoreAndFollowsTheLocation()
		{
			// Rows start at [10] and are sorted by distance. Load More appends the far Retiro
			// Campground at [14], and moving the gps next to it re-sorts it to the top at 1.4 km
			// on screen 4.
			var shown = Harness.Device(Harness.NewHome(), server, "tap List", "answer Allow", "tap Load More", "gps 40.41 -3.70", "tap Retiro Campground");
			Assert.Contains("[10] row place_category_icons/medium/other.png / \"Casa Verde Hostel Garden\" / \"0.9 km North East\"\n" +
				"[11] row place_category_icons/medium/campground.png / \"Bosque Camp\" / \"1.0 km South West\"\n" +
				"[12] row place_category_icons/medium/campground.png / \"Old Market Camp\" / \"2.6 km South West\"\n" +
				"[13] row place_category_icons/medium/wild_camping.png / \"Lakeside Lot\" / \"3.1 km North East\"\n[14] button \"Load More\"", Harness.Screen(shown, 2));
			Assert.Contains("[14] row place_category_icons/medium/campground.png / \"Retiro Campground\" / \"9,064.3 km North East\"", Harness.Screen(shown, 3));
			Assert.Contains("[10] row place_category_icons/medium/campground.png / \"Retiro Campground\" / \"1.4 km North East\"", Harness.Screen(shown, 4));
			Assert.Contains("== Place Details ==", Harness.Screen(shown, 5));
			Assert.Contains("label \"Retiro Campground\"", Harness.Screen(shown, 5));
		}

		[Fact]
		public void J5_ViewInMappingAppSendsTheGeoIntentToAMapsApp()
		{
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(OpenBosqueCamp, "tap View In Mapping App"));
			Assert.Contains("shown: maps: geo:0,0?q=19.42600,-99.14000(Bosque%20Camp)", Harness.LastScreen(shown));
		}

		[Fact]
		public void J6_ShareMailsThePlaceOnceStorageIsAllowedAndExplainsWhyAfterADenial()
		{
			// Command 6 denies storage, so no mail goes out. Command 7 explains why before asking
			// again, 8 dismisses that and asks again, and 9 allows, after which the mail appears.
			var shown = Harness.Device(Harness.NewHome(), server, Harness.Steps(OpenBosqueCamp, "tap Share", "answer Deny", "tap Share", "answer OK", "answer Allow"));
			Assert.Contains(">> permission: android.permission.WRITE_EXTERNAL_STORAGE", Harness.Screen(shown, 5));
			Assert.DoesNotContain("mail", Harness.Screen(shown, 6));
			Assert.Contains(">> alert:  - We need permission to access your storage in order to attach images to the e-mail.", Harness.Screen(shown, 7));
			Assert.Contains(">> permission: android.permission.WRITE_EXTERNAL_STORAGE", Harness.Screen(shown, 8));
			Assert.Contains("shown: mail (text/html)\nTo: \nSubject: Bosque Camp\nI wanted to share this place with you:\n\n Bosque Camp\n 19.42600, -99.14000\n" +
				" Category: Campground\n Shady campground in a park west of the old centre, with hot showers and Wi-Fi at the office.\n" +
				"  Country: Mexico \n  Date Verified: 08/02/2023 \n  Website: www.bosquecamp.example \n  Open for Business: Open \n  Showers: Hot \n  Wi-Fi: Wi-Fi\n\n",
				Harness.Screen(shown, 9));
		}

		[Fact]
		public void J13_AManualLocationReplacesTheGpsUntilTheSwitchIsTurnedOn()
		{
			// Item 3 opens the coordinates page prefilled from the GPS fix. Save makes the typed
			// values a manual location, and toggling item 9 goes back to GPS.
			var shown = Harness.Device(Harness.NewHome(), server, "tap List", "answer Allow", "tap 3", "answer OK",
				"type 6 40.4153", "type 9 -3.6845", "type 4 650", "tap Save", "toggle 9");
			Assert.Contains("== GPS Coordinates ==\n[1] label \"GPS Format\" (tap)\n[2] label \"Simple\" (tap)\n[3] label \"Altitude (masl):\"\n" +
				"[4] entry \"-1.0\"\n[5] label \"Latitude:\"\n[6] entry \"19.43260\"", Harness.Screen(shown, 4));
			var manual = Harness.Screen(shown, 8);
			Assert.Contains("[3] label \"40.41530, -3.68450\" (tap)", manual);
			Assert.Contains("[6] label \"Altitude: 650 m\" (tap)\n[7] label \"Tap to set location\"", manual);
			Assert.Contains("[9] switch off\n[10] row place_category_icons/medium/campground.png / \"Retiro Campground\" / \"0 m North\"", manual);
			var gps = Harness.Screen(shown, 9);
			Assert.Contains("[3] label \"19.43260, -99.13320\" (tap)", gps);
			Assert.Contains("[9] switch on\n[10] row place_category_icons/medium/other.png / \"Casa Verde Hostel Garden\"", gps);
		}

		[Fact]
		public void J13_TheCoordinatesPageChecksRangesAndZerosInEachFormatAndTakesTheGpsFix()
		{
			// Each failed Save raises an alert that answer OK dismisses. A latitude of 95 is out
			// of range, 0 is refused without details, and an equal latitude and longitude are
			// refused together. In degrees, minutes and seconds, 60 seconds is refused.
			var shown = Harness.Device(Harness.NewHome(), server, "tap List", "answer Allow", "gps 40.4153 -3.6845 650 5", "tap 3", "answer OK",
				"type 6 95", "tap Save", "answer OK", "type 6 0", "tap Save", "answer OK", "type 6 8.937552", "type 9 8.937552", "tap Save", "answer OK",
				"tap 2", "tap H dd° mm' ss.ss\"", "type 21 60", "tap Save", "answer OK", "tap Set Values To Current GPS Location",
				"tap 2", "tap H dd° mm.mmm'", "type 10 30", "tap Save", "tap 3", "type 10 3O", "tap Save");
			const string oops = ">> alert: Error - Oops..  It doesn't look like ";
			Assert.Contains(oops + "you entered a valid value for the Latitude field.  Details: Value is out of bounds (-90 to 90)", Harness.Screen(shown, 7));
			Assert.Contains(oops + "you entered a valid value for the Latitude field  [OK]", Harness.Screen(shown, 10));
			Assert.Contains(oops + "the values for the Latitude and Longitude fields are valid", Harness.Screen(shown, 14));
			// 0.4153 × 60 = 24.918 minutes and 0.918 × 60 = 55.08 seconds. For -3.6845, 0.6845 ×
			// 60 = 41.07 and 0.07 × 60 = 4.20, shown as West.
			Assert.Contains("[7] label \"North\" (tap)\n[8] entry \"40\"\n[9] label \"°\"\n[10] entry \"24\"\n[11] label \"'\"\n[12] entry \"55.08\"", Harness.Screen(shown, 17));
			Assert.Contains("[16] label \"West\" (tap)\n[17] entry \"3\"\n[18] label \"°\"\n[19] entry \"41\"\n[20] label \"'\"\n[21] entry \"4.20\"", Harness.Screen(shown, 17));
			Assert.Contains(oops + "you entered a valid value for the Longitude Seconds field.  Details: Value is out of bounds (0 to 60)", Harness.Screen(shown, 19));
			// The rejected 60 stays in its entry until Set Values To Current GPS Location reloads
			// the fix on screen 21.
			Assert.Contains("[21] entry \"60\"", Harness.Screen(shown, 20));
			Assert.Contains("[21] entry \"4.20\"", Harness.Screen(shown, 21));
			Assert.Contains("[8] entry \"40\"\n[9] label \"°\"\n[10] entry \"24.918\"", Harness.Screen(shown, 23));
			Assert.Contains("[3] label \"N 40°30.000', W 3°41.070'\" (tap)", Harness.Screen(shown, 25));
			// "3O" holds a letter O, so it fails parsing rather than a range check.
			Assert.Contains(oops + "you entered a valid value for the Latitude Minutes field.  Details: Error parsing value", Harness.LastScreen(shown));
		}
	}
}
