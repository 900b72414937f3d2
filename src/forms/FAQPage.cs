/*
 * Shows a help page built from a bundled FAQ HTML asset, with a contact button underneath. The
 * constructor reads the whole asset and fills in a mail subject naming the app version, runtime
 * platform and OS version. It then hands the HTML to a web view. Tapping the button opens a
 * support e-mail with the same subject, or tells the user to write by hand when the device cannot
 * send mail.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{

  public class FAQPage : OLContentPage
        {
            public FAQPage()
            {
                this.Title = "FAQ";

                var src = new HtmlWebViewSource();

                var stream = FileUtil.GetAssetStream("FAQ", "html");
                string faqText = "";
                // The using block disposes the reader, and with it the asset stream, once the text
                // has been read.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(stream)){
                    faqText = sr.ReadToEnd();
                }

                string mailSubject = "zalraRen Application (Version " + AppInfo.Version + " / " + Device.RuntimePlatform + " " + DeviceUtil.OSVersion + ")";
                // The subject is percent-escaped before it is spliced in at the placeholder, so
                // each space becomes %20 and each slash %2F inside the page markup.
                faqText = faqText.Replace("%%MAIL_SUBJECT%%", Uri.EscapeDataString(mailSubject));
                src.Html = faqText;

                // The web view takes the height left above the button frame but asks for at least
                // 100 units.
                this.Content = new StackLayout
                {
                    Children = {
                        new WebView { Source = src, VerticalOptions=LayoutOptions.FillAndExpand, MinimumHeightRequest=100},
                        new Frame { Padding=5, Content = new StackLayout{ Children = {
                                new  Button{ Text = "Contact Us", Command = new Command(this.OnContactUsTapped) }
                        } } }
                    }
                };

            }

        public void OnContactUsTapped()
        {
            if (EmailService.CanSend())
            {
                string mailSubject = "zalraRen Application (Version " + AppInfo.Version + " / " + Device.RuntimePlatform + " " + DeviceUtil.OSVersion + ")";

                EmailService.SendEmail("support@travelguide.example", mailSubject, "", false, null);
            }else{
                DisplayAlert("", "Oops..  It looks like your device can't send e-mail.  Feel free to e-mail us at support@travelguide.example", "OK");
            }
        }
    }
}
