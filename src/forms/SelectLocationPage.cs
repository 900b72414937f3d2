/*
 * Lets the user pick a location with a GPSView and confirm it. The view listens for location
 * updates only while the page is on screen. Confirming without a GPS lock asks the user first, and
 * choosing to wait leaves the page open. Otherwise the chosen location goes to the caller's
 * action, or the page pops itself when no action was given.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
	public class SelectLocationPage : OLContentPage
	{
		#region Constructors
		public SelectLocationPage( string prompt, System.Action<ILocation> action, bool useCurrentGPSCoordinates )
		{
			Title = "Select Location";

			_selectedAction = action;
			// When not using current coordinates, the view is also given the locator's stored GPS
			// location.
			if( useCurrentGPSCoordinates )
			{
				_gpsView = new GPSView( this, null );
			}
			else
			{
				_gpsView = new GPSView( this, null, ServiceLocator.theLocator.GPSLocation );
			}
			StackLayout layout = new StackLayout();
			layout.Children.Add( new Label()
				{
					Text = prompt,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Black
				}
			);
			layout.Children.Add( _gpsView );
			
			layout.Children.Add( new Button()
				{
					Text = "Use these coordinates",
					Command = new Command( onNextTapped )
				}
			);

			Content = layout;
		}
		#endregion Constructors

		#region Overrides
		protected override void OnAppearing()
		{
			base.OnAppearing ();
			if( _gpsView != null )
			{
				_gpsView.StartListeningToLocation();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();
			if( _gpsView != null )
			{
				_gpsView.StopListeningToLocation();
			}
		}
		#endregion Overrides

		#region Event handlers
		protected void onLocationChanged( ILocation newLocation )
		{
		}

		protected async void onNextTapped()
		{
			ILocator locator = ServiceLocator.theLocator;
			bool positionValid = true;
			if( ! locator.GPSLockAcquired )
			{
				// DisplayAlert returns true for Continue and false for Wait for GPS.
				if( ! await DisplayAlert( "", "GPS lock hasn't been acquired yet.  Would you like to continue anyways or wait for GPS lock?", "Continue", "Wait for GPS" ) )
				{
					positionValid = false;
				}
			}
			if( positionValid )
			{
				if( _selectedAction != null )
				{
					// The page does not pop itself here; the action decides what happens next.
					_selectedAction( _gpsView.Location );
				}
				else
				{
					Navigation.PopAsync();
				}
			}
		}
		#endregion Event handlers

		#region Protected Members
		protected Action<ILocation> _selectedAction;
		protected GPSView _gpsView;
		#endregion Protected Members
	}
}
