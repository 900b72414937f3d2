/*
 * Offers four ways to report that a place is in the wrong location and files the matching issue.
 * The two coordinate options push a GPS-picking page and file a wrong-location issue with the
 * location it returns. The unknown-location option files a comment without coordinates. The
 * could-not-find option, after confirmation, files a closed-place issue instead. Every submitted
 * path ends with Finish, which returns to the page the report started from.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
public class ReportProblemWrongLocationOptionsPage : ReportProblemOptionsPage
{


    public ReportProblemWrongLocationOptionsPage(OLContentPage parentPage, IPlace place) : base(parentPage, place, "Wrong Location", "Is '" + place.Name + "' in the wrong location?  Select an option below to help us fix it:")
	{

    }

     protected override ReportProblemOption[] GetOptions()
    {
        return new ReportProblemOption[] {
                    new ReportProblemOption{ Text = "I'm at this place right now and have correct GPS coordinates on my device",
                        Command = new Command(this.OnPlaceKnowLocationDeviceGPS)},
                    new ReportProblemOption{ Text = "I'm NOT at this place right now, but I know the correct GPS coordinates",
                        Command = new Command(this.OnPlaceKnowLocationEnterGPS)},
                    new ReportProblemOption{ Text = "I visited this place but don't have the correct GPS coordinates for it",
                        Command = new Command(this.OnPlaceUnknownLocation)},
                    new ReportProblemOption{ Text = "I couldn't find this place",
                        Command = new Command(this.OnPlaceCouldntFindTapped)}
                };
    }


    /// <summary>
    /// Wrong-location issues carry a location but no comment.
    /// </summary>
    protected void ReportPlaceWrongLocationIssue(DateTime dateVisited, Location loc)
    {
        zalraRen.Core.LocalIssue.CreateNewWrongLocationIssue(this._place, LocalIssue.REASON_LOCATION_WRONG,null, dateVisited, loc);
    }

    /// <summary>
    /// Unknown-location issues carry a comment but a null location.
    /// </summary>
    protected void ReportPlaceUnknownLocationIssue(DateTime dateVisited, string comment = null)  {
        zalraRen.Core.LocalIssue.CreateNewWrongLocationIssue(this._place, LocalIssue.REASON_LOCATION_UNKNOWN, comment, dateVisited, null);
    }

    /// <summary>
    /// Uses the same closed-place issue and reason as the could-not-find option on the closed-place
    /// page, so both routes file the same kind of report.
    /// </summary>
    protected void ReportPlaceCouldNotFindIssue(DateTime dateVisited) {
        zalraRen.Core.LocalIssue.CreateNewPlaceClosedIssue(this._place, LocalIssue.REASON_COULD_NOT_FIND, dateVisited, null);
    }

    protected void OnPlaceKnowLocationDeviceGPS()
    {
        // Passes null as the default location, unlike the entry option below, which passes the
        // place's stored coordinates.
        this.Navigation.PushAsync(new ReportProblemPickGPSPage("Wrong Location", "Wait for a GPS lock, and tap Submit:", "Submit", null, delegate (Location loc)
        {
            this.ReportPlaceWrongLocationIssue(DateTime.Now,loc);
            this.Finish();
        }));

    }


    protected void OnPlaceKnowLocationEnterGPS()
    {
        // The place's current coordinates are passed to the picker as its default location.
        Location defLoc = new zalraRen.Core.Location(this._place);
        this.Navigation.PushAsync(new ReportProblemPickGPSPage("Wrong Location", "Please enter the coordinates of this location and tap Submit:", "Submit", defLoc, delegate (Location loc)
        {
            this.ReportPlaceWrongLocationIssue(DateTime.Now, loc);
            this.Finish();
        }));

    }


    protected async void OnPlaceCouldntFindTapped()
    {
        var prompt = "Report issue that you couldn't find '" + this._place.Name + "'?";
        var response = await this.DisplayAlert("", prompt, "SUBMIT", "CANCEL");
        if (response)
        {
            this.ReportPlaceCouldNotFindIssue(DateTime.Now);
            this.Finish();
        }
    }

    protected void OnPlaceUnknownLocation()
    {
        // The delegate files the issue with whatever comment the page holds when it is submitted.
        this.Navigation.PushAsync(new ReportProblemAddCommentPage("Wrong Location", "Can you tell us anything about where '" + this._place.Name + "' is located?  Anything you can provide might help others find this spot in the future:", "Submit", delegate (ReportProblemAddCommentPage commentPage)
        {
            this.ReportPlaceUnknownLocationIssue(DateTime.Now,commentPage.Comment);
            this.Finish();
        }));
    }


}




}
