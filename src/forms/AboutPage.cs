/*
 * Builds a static information page that loads an HTML asset and fills its mail-subject placeholder
 * with the app version, platform and OS version. It shows that HTML in a WebView under a framed
 * version label and three buttons. Each button pushes another page onto the navigation stack
 * without awaiting it: an FAQ page, or a WebViewPage that loads the terms or privacy address.
 */
using System;
using System.IO;
using System.Net;

using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
	public class AboutPage : OLContentPage
	{
		public AboutPage()
		{
            Title = "About zalraRen";

            HtmlWebViewSource ws = new HtmlWebViewSource();

            // The asset is looked up by name and extension, and the StreamReader's using block
            // also disposes this stream when reading ends.
            Stream stream = FileUtil.GetAssetStream("AboutThisApp", "html");
            string htmlString = "";
            using (StreamReader reader = new StreamReader(stream))
            {
                htmlString = reader.ReadToEnd();
            }

            // Example subject: "zalraRen Application (Version 1.2 / Android 9)"; it is URL-encoded
            // below because it is inserted into the HTML, where spaces and slashes would otherwise
            // break the link.
            string mailSubject = "zalraRen Application (Version " + AppInfo.Version + 
                                 " / "+Device.RuntimePlatform+" " + DeviceUtil.OSVersion + ")";
            // Replace substitutes every occurrence of the placeholder; if the asset has none, the
            // HTML is shown unchanged.
            htmlString = htmlString.Replace("%%MAIL_SUBJECT%%", Uri.EscapeDataString(mailSubject));

            ws.Html = htmlString;

            StackLayout sl = new StackLayout();
            sl.Children.Add(new Frame() {
                Padding = 5,
                Content = new StackLayout() {
                    Children = {
                        new Label{ Text="Version: "+AppInfo.Version,FontAttributes=FontAttributes.Bold,FontSize=18 },
                        new Button {
                            Command = new Command(OnContactUsTapped),
                            Text="Contact Us"
                        },
                        new Button {
                            Command = new Command(OnTermsOfServiceTapped),
                            Text="Terms of Service"
                        },
                        new Button {
                            Command = new Command(OnPrivacyPolicyTapped),
                            Text="Privacy Policy"
                        },
                    }
                }
            });
            // FillAndExpand lets the WebView take all height left below the button frame, with 100
            // as its requested minimum.
            sl.Children.Add(new WebView() { Source = ws, VerticalOptions = LayoutOptions.FillAndExpand, MinimumHeightRequest = 100 });


            Content = sl;

		}
        
        public void OnContactUsTapped() {
            // The Contact Us button opens the FAQ page rather than composing mail; PushAsync is
            // not awaited, so the handler returns before navigation finishes.
            Navigation.PushAsync(new FAQPage());
        }

        public void OnTermsOfServiceTapped()
        {
            Navigation.PushAsync(new WebViewPage("Terms of Service", "http://www.zalraren.com/terms/"));
        }

        public void OnPrivacyPolicyTapped()
        {
            Navigation.PushAsync(new WebViewPage("Privacy Policy","http://www.zalraren.com/privacy_policy/"));
        }


    }

}
