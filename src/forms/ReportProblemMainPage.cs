/*
 * First page of the problem-report flow for a place, listing five problem kinds. Three of them
 * push a more specific options page that carries along the same parent page and place. One routes
 * to check-in or place corrections, and the last collects a comment and files a general issue. The
 * static Finish is the shared exit for the report pages: it unwinds navigation back to the parent
 * page and thanks the user.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{



    public class ReportProblemMainPage : ReportProblemOptionsPage
    {
        public ReportProblemMainPage(OLContentPage parentPage, IPlace place) : base(parentPage, place, "Report a Problem", "What is the problem with '" + place.Name + "'?")
        {
        }

        public static void Finish(OLContentPage childPage, OLContentPage parentPage)
        {
            // Pops from the topmost page's navigation down to the parent. This removes every
            // report page pushed above the parent in one step, for example the main,
            // closed-options and comment pages together.
            parentPage.Navigation.NavigationStack.Last().Navigation.PopToPage(parentPage);
            // The thank-you alert is shown on the parent because the report pages are being
            // removed.
            parentPage.DisplayAlert("", "Thank you for your report! We'll review it as soon as we can. Other overlanders will thank you for your contribution.", "OK");
        }

        protected override ReportProblemOption[] GetOptions()
        {
            return new ReportProblemOption[] {
                new ReportProblemOption{ Text = "This place is closed or doesn't exist", 
                    Command = new Command(this.OnPlaceClosedTapped)},
                new ReportProblemOption{ Text = "This place is in the wrong location",
                    Command = new Command(this.OnWrongLocationTapped)},
                new ReportProblemOption{ Text = "This place is a duplicate",
                    Command = new Command(this.OnPlaceDuplicateTapped)},
                new ReportProblemOption{ Text = "The details, description or amenities are wrong",
                    Command = new Command(this.OnAmenitiesWrongTapped)},
                new ReportProblemOption{ Text = "Something else...", 
                    Command = new Command(this.OnOtherTapped)},
            };
        }


        protected void OnPlaceClosedTapped()
        {
            this.Navigation.PushAsync(new ReportProblemClosedOptionsPage(this._parentPage,this._place));
        }

        protected void OnWrongLocationTapped()
        {
            this.Navigation.PushAsync(new ReportProblemWrongLocationOptionsPage(this._parentPage, this._place));
        }

        protected void OnPlaceDuplicateTapped()
        {
            this.Navigation.PushAsync(new ReportProblemDuplicatePage(this._parentPage,this._place));
        }

        /// <summary>
        /// Corrections need a check-in. A user who already has one goes straight to corrections for
        /// their latest check-in, while everyone else is asked to check in first.
        /// </summary>
        protected async void OnAmenitiesWrongTapped()
        {
            if (this._place.LocalUserCheckedIn())
            {
                await this.Navigation.PopAsync(); //remove this options page
                LocalCheckIn checkin = this._place.LocalCheckIns.Last();
                // This is pushed on the parent's navigation after the pop, so the corrections page
                // sits directly above the parent instead of above a report page.
                await this._parentPage.Navigation.PushAsync(PlaceCorrectionsPage.Create(this._place,checkin));

            }else if (await this.DisplayAlert("","You can correct the amenities after you check-in to this place.  Would you like to check-in now?","OK","Cancel")){
                    //check-in for the local user and them take them to the amenities page
                await this.Navigation.PopAsync(); //remove this options page
                await this._parentPage.Navigation.PushAsync(new CheckInToPlacePage(_place));
                
            }
        }


        protected void OnOtherTapped()
        {
            this.Navigation.PushAsync(new ReportProblemAddCommentPage("Report a Problem","Describe the problem with '" + this._place.Name + "' and we'll have someone take a look at it:", "Submit", delegate(ReportProblemAddCommentPage commentPage)
            {
                this.ReportOtherIssue(commentPage.Comment);
                this.Finish();
            }));

        }

        protected void ReportOtherIssue( string comment)
        {
            LocalIssue.CreateNewPlaceOtherIssue(this._place, comment);
        }



    }






	
}
