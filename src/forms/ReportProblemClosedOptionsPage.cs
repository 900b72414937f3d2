/*
 * Offers the ways a place can be reported as closed and records the matching closed-place issue.
 * Two options confirm with a dialog, and the third collects a free-text comment on a pushed page.
 * Each path that submits stores the issue through ReportPlaceClosed and then calls Finish, which
 * returns to the page the report started from.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;


namespace zalraRen.forms
{

public class ReportProblemClosedOptionsPage : ReportProblemOptionsPage
{

    public ReportProblemClosedOptionsPage(OLContentPage parentPage, IPlace place) : base(parentPage, place, "Place is Closed", "Is '" + place.Name + "' closed or no longer in business?  Select the option below that best describes the situation:")
	{

	}

     /// <summary>
     /// The base constructor calls this, so the option list is built before this class's
     /// constructor body runs. The commands only bind to the handler methods here.
     /// </summary>
     protected override ReportProblemOption[] GetOptions()
    {
        return new ReportProblemOption[] {
                    new ReportProblemOption{ Text = "This place is permanently closed.",
                        Command = new Command(this.OnPlaceClosedTapped)},
                    new ReportProblemOption{ Text = "I tried to visit this place but couldn't find it.",
                        Command = new Command(this.OnPlaceCouldntFindTapped)},
                    new ReportProblemOption{ Text = "Other",
                        Command = new Command(this.OnOtherTapped)}
                };
    }

    /// <summary>
    /// Every caller here passes the current time as the visit date. A comment is only supplied for
    /// the Other reason.
    /// </summary>
    protected void ReportPlaceClosed(string reason, DateTime dateVisited, string comment = null){
        zalraRen.Core.LocalIssue.CreateNewPlaceClosedIssue(this._place, reason, dateVisited, comment);
    }


    protected async void OnPlaceClosedTapped()
    {

        var prompt = "Report issue that '" + this._place.Name + "' is closed?";
        var response = await this.DisplayAlert("",prompt,"SUBMIT","CANCEL");
        if (response)
        {
            this.ReportPlaceClosed(LocalIssue.REASON_CLOSED_PERMANENTLY, DateTime.Now);
            this.Finish();
        }
    }


    protected async void OnPlaceCouldntFindTapped()
    {
        var prompt = "Report issue that you couldn't find '" + this._place.Name + "'?";
        var response = await this.DisplayAlert("", prompt, "SUBMIT", "CANCEL");
        if (response)
        {
            this.ReportPlaceClosed(LocalIssue.REASON_COULD_NOT_FIND, DateTime.Now);
            this.Finish();
        }
    }

    protected void OnOtherTapped()
    {
        // The delegate runs when the comment page is submitted and reads the typed comment from
        // that page.
        this.Navigation.PushAsync(new ReportProblemAddCommentPage("Place is Closed","Why do you think '" + this._place.Name + "' is closed?  Please give us a brief description:","Submit", delegate (ReportProblemAddCommentPage commentPage)
        {
            this.ReportPlaceClosed(LocalIssue.REASON_OTHER, DateTime.Now, commentPage.Comment);
            this.Finish();
        }));
    }



    }// end class



}// end namespace
