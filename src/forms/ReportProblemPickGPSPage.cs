/*
 * Lets the user pick coordinates for a problem report, with a GPSView between a prompt and a
 * button. The view starts from the given location when one is passed, listens for location only
 * while the page is visible, and the button hands the view's current Location to the callback.
 */
using System;
using zalraRen.Core;
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class ReportProblemPickGPSPage : OLContentPage
    {
        protected GPSView _gpsView;
        protected Action<Location> _onCoordinatesSelected;

        public ReportProblemPickGPSPage(
            string Title,
            string Prompt,
            string ReportButtonTitle,
            Location gpsLoc,
            Action<Location> OnCoordinatesSelected)
        {
            this.Title = Title;

            // A null location picks the GPSView constructor that takes no starting location.
            if (null == gpsLoc)
            {
                _gpsView = new GPSView(this, null);
            }
            else
            {
                _gpsView = new GPSView(this, null, gpsLoc);
            }

            _onCoordinatesSelected = OnCoordinatesSelected;

            var layout = new StackLayout();
            layout.Children.Add(new Label { Text = Prompt, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 20, FontAttributes = FontAttributes.Bold });
            layout.Children.Add(_gpsView);
            layout.Children.Add(new Button { Text = ReportButtonTitle, Command = new Command(OnReportTapped) });
            Content = layout;
        }

        /// <summary>
        /// Listening starts on every appearance and stops in OnDisappearing, so updates are
        /// received only while the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (null != _gpsView)
            {
                _gpsView.StartListeningToLocation();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (null != _gpsView)
            {
                _gpsView.StopListeningToLocation();
            }
        }

        protected void OnReportTapped()
        {
            // Passes the Location the view holds at the moment of the tap; with no callback the
            // tap does nothing.
            if (null != _onCoordinatesSelected)
            {
                _onCoordinatesSelected(_gpsView.Location);
            }
        }
    }
}
