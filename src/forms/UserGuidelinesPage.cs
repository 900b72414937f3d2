/*
 * Shows the user guidelines from a bundled HTML asset above a Contact Us button, built the same
 * way as the new-place criteria page. The asset is read whole, its mail-subject placeholder
 * receives the encoded subject made from app version, platform and OS string, and the WebView
 * fills the free height. Contact Us composes a mail with that subject in plain form, or shows an
 * alert when the device cannot send mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using zalraRen.Core;
using Xamarin.Forms;

namespace zalraRen.forms
{
	// ===========================================================================
	public class UserGuidelinesPage : OLContentPage
	{
		#region Constructors
		public UserGuidelinesPage () : base()
		{
			Title = "User Guidelines";

			HtmlWebViewSource html = new HtmlWebViewSource ();
			Stream assetStream = FileUtil.GetAssetStream ("UserGuidelines", "html");
			string htmlContent = "";
			// Disposing the reader also closes the asset stream.
			using (StreamReader sr = new StreamReader (assetStream)) {
				htmlContent = sr.ReadToEnd ();
			}
			string subject = "zalraRen Application (Version " + AppInfo.Version + " / " + Device.RuntimePlatform + " " + DeviceUtil.OSVersion + ")";
			// Every %%MAIL_SUBJECT%% becomes the URL-encoded subject so it can sit in a mailto
			// link. Spaces turn into "%20".
			htmlContent = htmlContent.Replace ("%%MAIL_SUBJECT%%", Uri.EscapeDataString (subject));
			html.Html = htmlContent;
			StackLayout layout = new StackLayout ();
			// Fill-and-expand gives the WebView the height left above the button frame, but no
			// less than the minimum of 100.
			layout.Children.Add (new WebView () {
				Source = html,
				VerticalOptions = LayoutOptions.FillAndExpand,
				MinimumHeightRequest = 100
			}
			);
			IList<View> children = layout.Children;
			Frame frame = new Frame ();
			frame.Padding = 5;
			StackLayout buttons = new StackLayout ();
			buttons.Children.Add (new Button () {
				Text = "Contact Us",
					Command = new Command (OnContactUsTapped)
				});
			frame.Content = buttons;
			children.Add (frame);

			Content = layout;
		}
		#endregion Constructors

		#region Event tapped
		/// <summary>
		/// CanSend is checked first; if mail cannot be sent, the alert names the contact address so
		/// the user can write to it by hand.
		/// </summary>
		public void OnContactUsTapped ()
		{
			if (EmailService.CanSend ()) {
				string subject = "zalraRen Application (Version " + AppInfo.Version + " / " + Device.RuntimePlatform + " " + DeviceUtil.OSVersion + ")";
				EmailService.SendEmail ("contact@mail.example", subject, "", false, null);
			} else {
				DisplayAlert ("", "Oops..  It looks like your device can't send e-mail.  Feel free to e-mail us at contact@mail.example", "OK");
			}
		}

		#endregion Event tapped
	}

}
