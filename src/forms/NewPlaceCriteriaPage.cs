/*
 * Shows the criteria for new places from a bundled HTML asset, with a Contact Us button below it.
 * The constructor reads the whole asset and inserts a subject line built from the app version, the
 * runtime platform and the OS string recorded by MainActivity. The result goes to a WebView set to
 * fill the free height. The button opens a mail composer with the same subject, or shows an alert
 * when the device cannot send mail.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using zalraRen.Core;
using System.Net;

namespace zalraRen.forms
{
	// ===========================================================================
	public class NewPlaceCriteriaPage : OLContentPage
	{
		#region Constructors
		public NewPlaceCriteriaPage() : base()
		{
			Title = "New Place Criteria";

			HtmlWebViewSource html = new HtmlWebViewSource();
			Stream assetStream = FileUtil.GetAssetStream( "PlaceCriteria", "html" );
			string htmlContent = "";
			// Disposing the reader also closes the asset stream.
			using( StreamReader sr = new StreamReader( assetStream ) )
			{
				htmlContent = sr.ReadToEnd();
			}
			string subject = "zalraRen Application (Version " + AppInfo.Version + " / " + Device.RuntimePlatform + " " + DeviceUtil.OSVersion + ")";
			// Every %%MAIL_SUBJECT%% in the asset becomes the URL-encoded subject, which is usable
			// inside a mailto link. Spaces encode as "%20", so "Version 1.0" becomes "Version%201.0".
			htmlContent = htmlContent.Replace( "%%MAIL_SUBJECT%%", Uri.EscapeDataString(subject) );
			html.Html = htmlContent;
			StackLayout layout = new StackLayout();
			// Fill-and-expand lets the WebView take the space left above the button frame.
			layout.Children.Add( new WebView()
				{
					Source = html,
					VerticalOptions = LayoutOptions.FillAndExpand,
					MinimumHeightRequest = 100
				}
			);
			IList<View> children = layout.Children;
			Frame frame = new Frame();
			frame.Padding = 5;
			StackLayout buttons = new StackLayout();
			buttons.Children.Add( new Button()
				{
					Text = "Contact Us",
					Command = new Command( OnContactUsTapped )
				} );
			frame.Content = buttons;
			children.Add( frame );

			Content = layout;
		}
		#endregion Constructors

		#region Event tapped
		/// <summary>
		/// The subject is rebuilt here in plain, unencoded form for the mail service, and the body
		/// is left empty.
		/// </summary>
		public void OnContactUsTapped()
		{
			if( EmailService.CanSend() )
			{
				string subject = "zalraRen Application (Version " + AppInfo.Version + " / " + Device.RuntimePlatform + " " + DeviceUtil.OSVersion + ")";
				EmailService.SendEmail( "contact@mail.example", subject, "", false, null );
			}
			else
			{
				DisplayAlert( "", "Oops..  It looks like your device can't send e-mail.  Feel free to e-mail us at contact@mail.example", "OK" );
			}
		}

		#endregion Event tapped
	}
}
