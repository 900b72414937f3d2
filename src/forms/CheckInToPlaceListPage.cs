/*
 * Lists places near the current location so the user can pick one to check in to, opening a
 * check-in page for the tapped place; a list footer offers buttons to add a new place or read the
 * new-place help page.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    public class CheckInToPlaceListPage : PlaceListBasePage
    {
		public CheckInToPlaceListPage()
		{
			Title = "Check-In";

			// The footer and its two buttons are set before LoadContent runs.
			_listView.Footer = new StackLayout()
            {
                Children = {
                    new Button()
                    {
                        Text = "Add New Place",
                        Command = new Command(OnAddNewPlaceTapped)
                    },
                    new Button()
                    {
                        Text = "New Place Help",
                        Command = new Command(OnHelpTapped)
                    }
                }
            };

            LoadContent();
		}

        public override void OnPlaceTapped(IPlace place)
        {
            Navigation.PushAsync(new CheckInToPlacePage(place));
        }

        public override void PopulateTable()
        {
            base.PopulateTable();

            // Runs after the base class version. It passes the stored latitude and longitude with
            // a fixed radius argument of 10.
            _places = zalraRen.Core.PlaceHelper.thePlaceHelper.GetPlacesInRadius(
                            _location.Latitude, _location.Longitude, 10,
                            null, false);
        }

        protected async void OnAddNewPlaceTapped()
        {
            // The wizard gets this page as its owner. Start is called without waiting for any
            // result.
            var createNewPlaceWizard = new CreatePlaceWizard(this);
            createNewPlaceWizard.Start();
        }

        protected void OnHelpTapped()
        {
            Navigation.PushAsync(new NewPlaceCriteriaPage());
        }
    }
}
