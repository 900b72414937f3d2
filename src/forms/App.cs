using zalraRen.Core;
using zalraRen.forms;

using Xamarin.Forms;


namespace zalraRen.forms
{
	public class App : Application
	{
		protected static App _theApp = null;

		static public App theApp
		{
			get { return _theApp; }
		}

		public event System.EventHandler<App> AppSleep;
		public event System.EventHandler<App> AppResume;


		public App()
		{
			// Set before anything else so that singletons created during construction can reach
			// theApp.
			_theApp = this; // do first for any potential lazy-loaded singletons

			ColorScheme.InitializeColorScheme();
			this.MainPage = new NavigationPage(new HomePage());
		}

		/// <summary>
		/// Touching these properties creates the singletons at startup instead of on first use.
		/// </summary>
		protected override void OnStart()
		{
			// not lazy-loaded
			var noop0 = Network.theNetwork; // this initializes the Network
			var noop1 = Synchronizer.theSynchronizer; // this initializes the Synchronizer
			var noop2 = ServiceLocator.theLocator; // this initializes the Locator

			System.Console.WriteLine("Initialized singletons", noop0, noop1, noop2);
		}

		protected override void OnSleep()
		{
			// The handler is null when no one has subscribed, and invoking it then would throw.
			if (AppSleep != null)
			{
				AppSleep(this, this);
			}
		}

		protected override void OnResume()
		{
			if (AppResume != null)
			{
				AppResume(this, this);
			}
		}
	}
}
