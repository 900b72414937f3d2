/*
 * Checks the help and about pages against a mail subject built from the versionName in the
 * AndroidManifest.xml beside the test binaries. The tests pass no server, strip carriage returns
 * from the output and count screens by command. Three of them follow a Contact Us button into a
 * mail, the last through a denied and then granted storage permission.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace zalraRen.Tests
{
	public class HelpTests
	{
		static readonly string Version = Regex.Match(File.ReadAllText(Path.Combine(Harness.Dir, "AndroidManifest.xml")), "versionName=\"([^\"]*)\"").Groups[1].Value;
		/// <summary>
		/// The About page shows the same versionName, and Android P (28) is fixed text here. The
		/// links carry the subject escaped and the mails carry it plain.
		/// </summary>
		static readonly string Subject = "zalraRen Application (Version " + Version + " / Android P (28))";

		static string Mail(string to) { return "To: " + to + "\nSubject: " + Subject; }

		[Fact]
		public void HelpCenterShowsTheThreePagesWithTheirMailSubjectAndTheCategories()
		{
			var shown = Harness.Device(Harness.NewHome(), null, "tap Help Center", "tap Critera for New Places", "back",
				"tap Frequenty Asked Questions", "back", "tap User Guidelines", "back", "tap Categories").Replace("\r", "");
			// The help pages embed mailto links whose subject query is the data-escaped subject,
			// so spaces appear as %20.
			var link = "?subject=" + Uri.EscapeDataString(Subject);
			Assert.Contains("== New Place Criteria ==\n[1] web \"New Place Criteria\" link mailto:contact@mail.example" + link, shown);
			Assert.Contains("== FAQ ==\n[1] web \"FAQ\" link mailto:support@travelguide.example" + link, shown);
			Assert.Contains("== User Guidelines ==\n[1] web \"User Guidelines\" link mailto:contact@mail.example" + link, shown);
			var categories = Harness.LastScreen(shown);
			Assert.Contains("== Categories ==", categories);
			Assert.Contains("[1] row place_category_icons/medium/campground.png / \"Campground\" / \"A site with pitches for tents and vehicles.\"", categories);
			Assert.Contains("[3] row place_category_icons/medium/other.png / \"Other\" / \"Any other place useful to travellers.\"", categories);
		}

		[Fact]
		public void ContactUsOnTheCriteriaFAQAndGuidelinesPagesWritesTheMail()
		{
			// Storage is allowed once, at command 4, and the later Contact Us taps on screens 7
			// and 10 bring up mail without a new prompt.
			var shown = Harness.Device(Harness.NewHome(), null, "tap Help Center", "tap Critera for New Places", "tap Contact Us", "answer Allow", "back",
				"tap Frequenty Asked Questions", "tap Contact Us", "back", "tap User Guidelines", "tap Contact Us").Replace("\r", "");
			Assert.Contains("shown: mail (plain/text)\n" + Mail("contact@mail.example"), Harness.Screen(shown, 4));
			Assert.Contains("shown: mail (plain/text)\n" + Mail("support@travelguide.example"), Harness.Screen(shown, 7));
			Assert.Contains("shown: mail (plain/text)\n" + Mail("contact@mail.example"), Harness.Screen(shown, 10));
		}

		[Fact]
		public void AboutShowsTheManifestVersionItsPageAndOpensContactTermsAndPrivacy()
		{
			var shown = Harness.Device(Harness.NewHome(), null, "tap Settings", "tap About this App", "tap Contact Us", "back",
				"tap Terms of Service", "back", "tap Privacy Policy").Replace("\r", "");
			Assert.Contains("== About zalraRen ==\n[1] label \"Version: " + Version + "\"", Harness.Screen(shown, 2));
			Assert.Contains("web \"About zalraRen\" link mailto:support@travelguide.example?subject=" + Uri.EscapeDataString(Subject), Harness.Screen(shown, 2));
			// Contact Us on the About page opens the FAQ page, not a mail.
			Assert.Contains("== FAQ ==", Harness.Screen(shown, 3));
			Assert.Contains("== Terms of Service ==\n[1] web http://www.zalraren.com/terms/", Harness.Screen(shown, 5));
			Assert.Contains("== Privacy Policy ==\n[1] web http://www.zalraren.com/privacy_policy/", Harness.Screen(shown, 7));
		}

		[Fact]
		public void ContactUsSendsNoMailWithoutStoragePermissionAndExplainsWhyWhenAskingAgain()
		{
			// Command 3 asks for storage and 4 denies, so no mail shows. Command 5 explains the
			// need before asking again, 6 dismisses that and asks again, and 7 allows, which
			// brings up the mail.
			var shown = Harness.Device(Harness.NewHome(), null, "tap Help Center", "tap Frequenty Asked Questions",
				"tap Contact Us", "answer Deny", "tap Contact Us", "answer OK", "answer Allow").Replace("\r", "");
			Assert.DoesNotContain("shown: mail", Harness.Screen(shown, 4));
			Assert.Contains(">> alert:  - We need permission to access your storage in order to attach data to the e-mail.", Harness.Screen(shown, 5));
			Assert.Contains(">> permission: android.permission.WRITE_EXTERNAL_STORAGE", Harness.Screen(shown, 6));
			Assert.Contains("shown: mail (plain/text)\n" + Mail("support@travelguide.example"), Harness.Screen(shown, 7));
		}
	}
}
