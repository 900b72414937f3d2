/*
 * Shows the settings menu as a table with two sections: one with preferences, login and
 * synchronize, and one with database information and about. Tapping a cell runs its command, and
 * each command pushes the matching page onto the navigation stack.
 */
using Xamarin.Forms;
using zalraRen.Core;


namespace zalraRen.forms
{
    public class SettingsPage : OLContentPage
	{
		public SettingsPage ()
		{
			Title = "Settings";

            // The table is built declaratively. Each TextCell's Command wraps one of the handler
            // methods below, so adding a setting means adding a cell and a handler.
            var rootTable = new TableRoot("Settings")
            {
                new TableSection("My Preferences")
                {
					new TextCell()
					{
						Text = "Preferences",
						TextColor = ColorScheme.ListViewItemTextColor,
						Detail="Unit Preferences, your personal profile",
                        Command = new Command(OnPreferencesTapped)
                    },
                    new TextCell()
                    {
                        Text = "Login / Register",
                        TextColor = ColorScheme.ListViewItemTextColor,
                        Detail = "Register & Login",
                        Command = new Command(OnRegisterLoginTapped)
                    },
                    new TextCell()
                    {
                        Text = "Synchronize",
                        TextColor = ColorScheme.ListViewItemTextColor,
                        Detail = "Get the latest places (requires internet)",
                        Command = new Command(OnSynchronizeTapped)
                    }
                },
                new TableSection("About")
                {
                    new TextCell()
                    {
                        Text = "Database Info",
                        TextColor = ColorScheme.ListViewItemTextColor,
                        Detail = "Local Database Information",
                        Command = new Command(OnDatabaseInfoTapped)
                    },
                    new TextCell()
                    {
                        Text = "About this App",
                        TextColor = ColorScheme.ListViewItemTextColor,
                        Detail = "Contact information, about this App",
                        Command = new Command(OnAboutTapped)
                    }
                }
            };

            // The TableView is the only child of the stack, which fills the page vertically.
            StackLayout pageStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
								new TableView(){ Root = rootTable }
                          }
            };

            Content = pageStack;
        }

        /// <summary>
        /// Each handler pushes a new instance of its page every time it runs, and none of them
        /// awaits the navigation.
        /// </summary>
        public void OnPreferencesTapped()
        {
            Navigation.PushAsync(new PreferencesPage());
        }

        public void OnRegisterLoginTapped()
        {
            Navigation.PushAsync(new LoginPage());
        }

        public void OnSynchronizeTapped()
        {
            Navigation.PushAsync(new SynchronizePage());
        }

        public void OnDatabaseInfoTapped()
        {
            Navigation.PushAsync(new DatabaseInfoPage());
        }

        public void OnAboutTapped()
        {
            Navigation.PushAsync(new AboutPage());
        }
    }
}
