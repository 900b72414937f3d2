/*
 * Shows a help menu: a framed column of four buttons, each of whose commands pushes a newly built
 * information page onto the navigation stack. The pages are new-place criteria, the FAQ, the
 * category legend and the user guidelines.
 */
using System.Collections.Generic;
using Android;
using Xamarin.Forms;

namespace zalraRen.forms
{
	// ===========================================================================
	public class HelpCenterPage : OLContentPage
	{

		#region Constructors
		public HelpCenterPage() : base()
		{
			Title = "Help Center";
			StackLayout layout = new StackLayout();
			IList<View> children = layout.Children;

			Frame frame = new Frame();
			frame.Padding = 5;
			StackLayout buttons = new StackLayout();
			buttons.Children.Add( new Button()
				{
					Text = "Critera for New Places",
					Command = new Command( OnCriteriaNewPlacesTapped )
				} );
			buttons.Children.Add( new Button()
				{
					Text = "Frequenty Asked Questions",
					Command = new Command( OnFAQTapped )
				} );
			buttons.Children.Add( new Button()
				{
					Text = "Categories",
					Command = new Command( OnCategoriesTapped )
				});
			buttons.Children.Add( new Button()
				{
					Text = "User Guidelines",
					Command = new Command( OnUserGuidelinesTapped )
				} );
			frame.Content = buttons;
			children.Add( frame );

			Content = layout;
		}
		#endregion Constructors

		#region Event tapped
		/// <summary>
		/// The push works only when this page sits inside a NavigationPage, and the same holds for
		/// the other three handlers.
		/// </summary>
		public void OnCriteriaNewPlacesTapped()
		{
			Navigation.PushAsync( new NewPlaceCriteriaPage() );
		}

		public void OnFAQTapped()
		{
			Navigation.PushAsync( new FAQPage() );
		}

		public void OnCategoriesTapped()
		{
			Navigation.PushAsync( new CategoryLegendPage() );
		}

		public void OnUserGuidelinesTapped()
		{
			Navigation.PushAsync( new UserGuidelinesPage() );
		}

		#endregion Event tapped
	}
}
