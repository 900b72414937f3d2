/*
 * Builds a detail screen for one place as a single scrolling stack, all assembled in the
 * constructor. The stack holds a header, open status, coordinates, altitude, contributor,
 * distance, last visit and description, photos, website, amenities, problem reporting, visitors,
 * external maps and action buttons. The text builders all read _place, and several labels get tap
 * handlers. Tapping GPS or altitude advances a unit preference and rebuilds that label's text.
 * Website and blog URLs are normalized by getHyperLink, and when opening one throws, the URL is
 * copied to the Android clipboard instead. The navigation handlers push the check-in, correction,
 * photo and problem-report pages for the same place.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json.Linq; 
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{
    public class PlacePage : OLContentPage
    {
        /// <summary>
        /// Set once in the constructor before any label is built, because every text builder and
        /// handler reads it.
        /// </summary>
        protected IPlace _place;
        /// <summary>
        /// Kept as a field so OnGpsTapped can replace its text after the units preference changes.
        /// </summary>
        protected Label _gpsLabel;
        /// <summary>
        /// Kept as a field so OnAltitudeTapped can rebuild its text in place.
        /// </summary>
        protected Label _altitudeLabel;
        /// <summary>
        /// The normalized website URL, or null; null means no website label is created and the
        /// website tap handler is never wired.
        /// </summary>
        protected string _placeWebsiteUrl;
        
        public PlacePage(IPlace place)
        {
            _place = place;
            Title = "Place Details";

            // IsOpen Label
            Label lblIsOpen = new Label();
            lblIsOpen.FontSize = Device.GetNamedSize(NamedSize.Medium, lblIsOpen);
            // Deleted is checked before open status, and both inner branches set the same warning,
            // so a deleted place shows it whether or not it is open.
            if (_place.Deleted)
            {
                lblIsOpen.TextColor = Color.Red;
                if (_place.IsPlaceOpenForBusiness())
                { lblIsOpen.Text = ("This place has been deleted!"); }
                else
                { lblIsOpen.Text = ("This place has been deleted!"); }
            }
            else if (_place.IsPlaceOpenForBusiness())
            { lblIsOpen.Text = "Open: YES"; }
            else
            {
                // Only the deleted and closed states get red text; an open place keeps the default
                // color.
                lblIsOpen.Text = "This place has been marked as closed!";
                lblIsOpen.TextColor = Color.Red;
            }

            // GPS Label
            _gpsLabel = new Label();
            _gpsLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, _gpsLabel);
            _gpsLabel.FormattedText = GetLocationText();
            _gpsLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnGpsTapped) });

            // Altitude Label	
            _altitudeLabel = new Label();
            _altitudeLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, _altitudeLabel);
            _altitudeLabel.FormattedText = GetAltitudeText();
            _altitudeLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnAltitudeTapped) });

            // Place website
            PropertyDef websiteUrlPropertyDef = _place.PlaceCategory.PropertyDefWithIdentifier("source_url");
            // When the category defines no "source_url" property, _placeWebsiteUrl stays null and
            // the website row is skipped.
            if (websiteUrlPropertyDef != null)
            {
                // The property value is cast to string; a null value goes through getHyperLink and
                // comes back null.
                string urlValue = getHyperLink((string)_place.GetPropertyValue(websiteUrlPropertyDef));
                {
                    // getHyperLink returns null for a null or whitespace-only value, so a blank
                    // website leaves no website row.
                    if (urlValue != null)
                    {
                        _placeWebsiteUrl = urlValue;
                    }
                }
            }

            Label lblPlaceWebsite = null;
            if (_placeWebsiteUrl != null)
            {
                lblPlaceWebsite = new Label { FormattedText = GetPlaceWebsiteText() };
                lblPlaceWebsite.FontSize = Device.GetNamedSize(NamedSize.Medium, lblPlaceWebsite);
                lblPlaceWebsite.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnVisitPlaceWebsiteTapped) });
            }
            
            // ContributedBy text
            Label lblContributedBy = null;
            // Null unless the place has a contributor blog or was created on this device, in which
            // case no contributor row is added.
            FormattedString contributedByText = GetContributedByText();
            if (contributedByText != null)
            {
                lblContributedBy = new Label { FormattedText = contributedByText };
                lblContributedBy.FontSize = Device.GetNamedSize(NamedSize.Medium, lblContributedBy);

                // A local place shows "You" as contributor, so its tap only explains the
                // attribution; a server place's tap offers to open the contributor's blog.
                if (_place.IsLocal)
                {
                    lblContributedBy.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnContributedByYouTapped) });
                }
                else
                {
                    lblContributedBy.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnContributedByTapped) });
                }
            }

            // Header
            StackLayout headerLayout = new StackLayout
            {
                Padding = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        // Icon on the left; name and category name stacked on the right.
                        Orientation = StackOrientation.Horizontal,
                        Children=
                        {
                            new Image
                            {
                               Source = _place.PlaceCategory.IconImageSource,
                               WidthRequest = 64,
                               HeightRequest = 64
                            },
                            new StackLayout
                            {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children=
                                {
                                    new Label { Text = _place.Name, HorizontalOptions=LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize=20, FontAttributes = FontAttributes.Bold},
                                    new Label { Text = _place.PlaceCategory.LocalizedName }
                                }
                            }
                        }
                    }
                }
            };

            // The header stack is reused as the root, so each Add below appends in display order
            // beneath the header.
            StackLayout layout = headerLayout;
            layout.Children.Add(lblIsOpen);
            layout.Children.Add(_gpsLabel);
            layout.Children.Add(_altitudeLabel);

            if (lblContributedBy!= null)
            {
                layout.Children.Add(lblContributedBy);
            }
            layout.Children.Add(new Label { FormattedText = GetPlaceInfoString() });

            // Divider
            layout.Children.Add(new BoxView { BackgroundColor = Color.Black, HeightRequest = 3 });

            // View N Photos option
            if (!_place.IsLocal && _place.PhotoCount > 0)
            {
                // Offered only for non-local places with at least one photo, since the photo page
                // is fetched from the server by ServerModelId.
                layout.Children.Add(new Button { Text = string.Format("View {0} Photos (Requires Internet)", _place.PhotoCount), Command = new Command(OnViewPhotosTapped) });
            }
            if (lblPlaceWebsite != null)
            {
                layout.Children.Add(lblPlaceWebsite);
            }

            layout.Children.Add(new Label { Text = "Amenities:", FontAttributes = FontAttributes.Bold });
            // Adds one AmenitiesView for the place below the "Amenities:" heading.
            LoadAmenities(layout);

            // Divider
            layout.Children.Add(new BoxView { BackgroundColor = Color.Black, HeightRequest = 3 });

            layout.Children.Add(new Label { Text = "Something wrong?" });
            layout.Children.Add(new Button { Text = "Report a Problem", Command = new Command(OnReportAProblemTapped) });

            layout.Children.Add(new BoxView { BackgroundColor = Color.Black, HeightRequest = 3 });

            // Visitors
            layout.Children.Add(new Label { Text = "Visitors:", FontAttributes = FontAttributes.Bold });
            // Adds one label holding all check-ins; with no check-ins the label is still added,
            // just empty.
            AddVisitors(layout);

            // ==== External Maps ====
            layout.Children.Add(new ExternalMapsView(this, _place));

            layout.Children.Add(new Button { Text = "Copy Coordinates", Command = new Command(OnCopyGpsCoordinates) });

            // The Share button is omitted when EmailService reports that mail can't be sent.
            if (EmailService.CanSend())
            {
                layout.Children.Add(new Button { Text = "Share", Command = new Command(OnShareTapped) });
            }

            layout.Children.Add(new Button { Text = "Check-In Here", Command = new Command(OnCheckInToPlaceTapped) });

            // The correction handler takes Last() of the local check-ins, which throws on an empty
            // sequence, so the button is only offered when LocalUserCheckedIn() is true.
            if (_place.LocalUserCheckedIn())
            {
                layout.Children.Add(new Button { Text = "Make a Correction", Command = new Command(OnMakeCorrectionTapped) });
            }

            // Wrapped in a ScrollView so the long stack can scroll.
            Content = new ScrollView { Content = layout };
        }

        // === Gesture Recognition  ===
        protected void OnGpsTapped()
        {
            // Advances the GPS units preference, then rebuilds the text; it also copies the
            // coordinates to the clipboard without the confirmation alert that
            // OnCopyGpsCoordinates shows.
            DevicePreferences.thePreferences.NextGpsUnitsOption();
            _gpsLabel.FormattedText = GetLocationText();
            forms.Droid.MainActivity.AndroidClipboardManager.Text = _place.LatLngString();
        }

        protected void OnAltitudeTapped()
        {
            // Altitude uses a separate units preference from GPS, advanced the same way before the
            // text is rebuilt.
            DevicePreferences.thePreferences.NextUnitsOption();
            _altitudeLabel.FormattedText = GetAltitudeText();
        }

        protected void OnVisitPlaceWebsiteTapped()
        {
            try
            {
                // The Uri constructor throws on a malformed string, so both parse and open
                // failures fall into the catch.
                Device.OpenUri(new Uri(_placeWebsiteUrl));
            }
            catch (Exception)
            {
                // If for some reason this won't work, copy the url to the clipboard
                string message = string.Format("It looks like the place website URL might be bad.  We've copied the website -- {0} -- to the clipboard so you can try pasting it in the local web browser.", _placeWebsiteUrl);
                // The alert is not awaited, so the clipboard copy happens while it is still on
                // screen.
                DisplayAlert("Oops...", message, "OK");
                CopyStringToClipboard(_placeWebsiteUrl);
            }
        }

        protected void CopyStringToClipboard(string strValue)
        {
            // Writes straight to the Android clipboard manager held by the main activity.
            forms.Droid.MainActivity.AndroidClipboardManager.Text = strValue;
        }

        // === Layout ===
        protected FormattedString GetPlaceWebsiteText()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "Place Website: " });
            formattedString.Spans.Add(new Span { Text = _placeWebsiteUrl, ForegroundColor = Color.Blue });
            return formattedString;
        }

        protected FormattedString GetContributedByText()
        {
            FormattedString formattedString = null;

            Blog contributedBy = _place.ContributedBy;
            // contributedBy.Name is only read when the place is not local, and in that case this
            // condition has already ensured contributedBy is non-null.
            if (contributedBy != null || _place.IsLocal)
            {
                formattedString = new FormattedString();
                formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "Contributed By: " });
                formattedString.Spans.Add(new Span
                {
                    Text = _place.IsLocal ? "You (thanks!)": contributedBy.Name, 
                    ForegroundColor = Color.Blue
                });
            }

            return formattedString;
        }

        protected FormattedString GetLocationText()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "GPS: " });
            formattedString.Spans.Add(new Span { Text = _place.LatLngString() });
            return formattedString;
        }

        protected FormattedString GetAltitudeText()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "Altitude: " });
            formattedString.Spans.Add(new Span { Text = _place.AltitudeString() });
            return formattedString;
        }

        protected FormattedString GetPlaceInfoString() 
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "Distance: " });
            // Newlines inside spans split this single label into separate lines.
            formattedString.Spans.Add(new Span { Text = _place.DistanceFromCurrentLocationString + "\n"});
            formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "Last Visited: " });
            // ToShortDateString formats with the current culture's short date pattern.
            formattedString.Spans.Add(new Span { Text = _place.DateVerified.ToShortDateString() + "\n" });
            formattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = "Description:\n" });
            formattedString.Spans.Add(new Span { Text = _place.Description });
            return formattedString;
        }

        protected void AddVisitors(StackLayout baseStackLayout)
        {
            FormattedString fS = new FormattedString();

            // Each check-in adds three spans: the bold blog name, " - " plus the visit date, then
            // the comment followed by a blank line.
            foreach (ICheckIn checkin in _place.CheckIns)
            {
                fS.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = checkin.Blog.Name });
                fS.Spans.Add(new Span { Text = " - " + checkin.Visited.ToShortDateString() + "\n"});           
                fS.Spans.Add(new Span { Text = checkin.Comment + "\n\n" });
            }

            baseStackLayout.Children.Add(new Label { FormattedText = fS });
        }

        public void LoadAmenities(StackLayout baseStackLayout)
        {
            baseStackLayout.Children.Add(new AmenitiesView(this, _place));
        }

        // === Navigation ===
        protected void OnCheckInToPlaceTapped()
        {
            Navigation.PushAsync(new CheckInToPlaceSelectDatePage(_place));
        }

        protected void OnMakeCorrectionTapped()
        {
            // The most recent local check-in is passed along and stored on any correction made,
            // which ties the correction to that check-in.
            LocalCheckIn lastCheckInForDevice = _place.LocalCheckIns.Last();
            // Create is used rather than the constructor because it runs LoadPage only after
            // construction is complete.
            Navigation.PushAsync(PlaceCorrectionsPage.Create(_place, lastCheckInForDevice));
        }

        protected void OnViewPhotosTapped()
        {
            // Local places have no server id to build the photo URL from, so nothing happens for
            // them.
            if (!_place.IsLocal)
            {
                string host = Network.theNetwork.Host;
                // The URL is built as host + "/places/" + server id + "/show_photos".
                string url = string.Format("{0}/places/{1}/show_photos", host, _place.ServerModelId);

                WebViewPage webViewPage = new WebViewPage("Photos", url);
                Navigation.PushAsync(webViewPage);
            }
        }

        protected async void OnReportAProblemTapped()
        {
            // The user confirms before the report page opens; Cancel leaves the screen unchanged.
            bool okTapped = await DisplayAlert("Report A Problem","Would you like to report a problem with this place?", "OK", "Cancel");
            if (okTapped)
            {
                ReportProblemMainPage reportProblemMainPage = new ReportProblemMainPage(this, _place);
                // The push task is handed to Forget rather than awaited.
                Navigation.PushAsync(reportProblemMainPage).Forget();
            }
        }

        protected void OnShareTapped()
        {
            EmailService.SharePlaceOnEmail(_place);
        }

        protected void OnCopyGpsCoordinates()
        {
            string latLongString = _place.LatLngString();

            forms.Droid.MainActivity.AndroidClipboardManager.Text = latLongString;

            // The alert is not awaited; the copy has already happened.
            DisplayAlert("", "The location has been copied to the clipboard!", "OK");
        }

        protected async void OnContributedByTapped()
        {
            Blog blog = _place.ContributedBy;
            if (blog != null)
            {
                // Normalized before the prompt; a null or blank blog URL still shows the prompt,
                // but OK then does nothing.
                string url = getHyperLink(blog.Url);
                bool okTapped = await DisplayAlert("", "Would you like to visit this blog (requires internet)?", "OK", "CANCEL");
                if (okTapped)
                {
                    if (url != null)
                    {
                        try
                        {
                            Device.OpenUri(new Uri(url));
                        }
                        catch (Exception)
                        {
                            // The message and the clipboard copy use the raw blog.Url, not the
                            // normalized url.
                            string message = string.Format("It looks like the blog URL might be bad.  We've copied the blog url -- {0} -- to the clipboard so you can try pasting it in the local web browser.", blog.Url);
                            DisplayAlert("Oops...", message, "OK").Forget();
                            CopyStringToClipboard(blog.Url);
                        }
                    }
                }
            }    
        }

        protected void OnContributedByYouTapped()
        {
            string message = "When other overlander's look at this place, this will show that you were the contributor (thanks!) and it will link to your blog.";
            // The alert is informational only and its task is not awaited.
            DisplayAlert("", message, "OK");
        }

        protected string getHyperLink(string url)
        {
            if (url != null)
            {
                // Trimming before the length check makes a whitespace-only value count as empty
                // and return null.
                url = url.Trim();
                if (url.Length > 0)
                {
                    // turn into http link
                    if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                        && !url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase)
                       )
                    {
                        url = "http://" + url;
                    }
                } else
                {
                    url = null;
                }
            }
            return url;
        }
    }
}
