/*
 * Base page for report option lists. It shows a bold prompt and then, for each option a subclass
 * supplies, a grey divider followed by a blue tappable label bound to that option's command.
 */
using Xamarin.Forms;
using zalraRen.Core;



namespace zalraRen.forms
{
public class ReportProblemOptionsPage : OLContentPage
{
    protected IPlace _place = null;
    protected OLContentPage _parentPage;

	public ReportProblemOptionsPage(OLContentPage parentPage, IPlace place, string Title, string Prompt)
	{
        this.Title = Title;
		// The place and parent are stored before GetOptions is called, because subclass overrides
		// run from this constructor and their labels and handlers rely on them.
		this._place = place;
        this._parentPage = parentPage;

        var options = GetOptions();
        var optionsView = new StackLayout { Children = { new Label { Text = Prompt, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 20, FontAttributes = FontAttributes.Bold } }, Padding=new Thickness(10) };
        var sep = new Xamarin.Forms.Color(0.85,0.85,0.85);
        foreach (var option in options){
            optionsView.Children.Add(new BoxView { BackgroundColor = Xamarin.Forms.Color.Black, HeightRequest=2, Color=sep});
            var label = new Label { Text = option.Text, TextColor = Xamarin.Forms.Color.Blue, HorizontalTextAlignment=TextAlignment.Center};
            label.GestureRecognizers.Add(new TapGestureRecognizer {Command = option.Command });
            optionsView.Children.Add(label);

        }
        Content = optionsView;
	}

    protected virtual ReportProblemOption[] GetOptions()
    {
        return null;
    }

    /// <summary>
    /// Shared exit for subclasses once an issue has been filed.
    /// </summary>
    protected void Finish()
    {
        ReportProblemMainPage.Finish(this, this._parentPage);
    }

}

}//end namespace zalraRen.forms
