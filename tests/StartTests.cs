/*
 * Starts the app with no commands and no server, and checks that the main menu shows its six
 * tappable rows.
 */
using Xunit;

namespace zalraRen.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheLauncherActivityBringsTheAppUpToItsHomePage()
		{
			var shown = Harness.Device(Harness.NewHome(), null);
			Assert.Contains("== Main Menu ==", shown);
			foreach (var row in new[] { "Map", "List", "Check-in", "Check-in history", "Settings", "Help Center" })
				Assert.Contains("label \"" + row + "\" (tap)", shown);
		}
	}
}
