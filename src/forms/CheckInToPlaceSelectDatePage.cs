/*
 * Lets the user pick the date they visited a place, then opens the check-in page for that place
 * and date. Before it navigates, the button handler sets the shared locator. If the date is today
 * and the user says they are at the place, automatic location updates stay on. Otherwise automatic
 * updates are switched off and the place becomes the manual location.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    public class CheckInToPlaceSelectDatePage : OLContentPage
    {
        protected DatePicker _datePicker;
        protected IPlace _place ;
        public CheckInToPlaceSelectDatePage (IPlace place)
        {
            Title = "Check-In";

            _place = place;
            // The picker starts on today, which is the only date that triggers the "at this
            // location now" question.
            _datePicker = new OLDatePicker(DateTime.Now);

            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Label { Text = "When did you visit this place?", FontAttributes=FontAttributes.Bold, FontSize = 18.0 },
                    _datePicker, new Button { Text = "Check-In", Command = new Command(OnCheckInButtonTapped) }
                }
            };
            Content = layout;
        }

        public async void OnCheckInButtonTapped()
        {
            DateTime chosenDate = _datePicker.Date;
            // Stays false for any past or future date, so those always take the manual-location
            // branch below.
            bool isAtLocationNow = false;
            // Ask about current location only if the chosen date is today
            if (chosenDate.Date == DateTime.Today)
            {
                bool atLocation = await DisplayAlert("", "Are you at this location right now?", "Yes", "No");
                if (atLocation)
                {
                    isAtLocationNow = true;
                }
            }

            // Double check we switch to manual mode, otherwise if user does both check-in and correction awkward things will happen
            if (!isAtLocationNow)
            {
                ServiceLocator.theLocator.AutoUpdateLocation = false;
                ServiceLocator.theLocator.SetManualLocation(_place);
            }
            else
            {
                ServiceLocator.theLocator.AutoUpdateLocation = true;
            }

            // The push is not awaited; its task is handed to Forget, so the handler ends without
            // waiting for navigation.
            Navigation.PushAsync(new CheckInToPlacePage(_place, chosenDate)).Forget();
        }


    }
}
