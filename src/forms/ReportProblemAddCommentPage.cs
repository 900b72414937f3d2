/*
 * Collects free text for a problem report with a prompt, a 150-high editor in a frame, and a
 * button. A tap copies the editor text into Comment and passes the page itself to the callback, so
 * the caller reads Comment from it.
 */
using System;
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class ReportProblemAddCommentPage : OLContentPage
    {
        protected OLEditor _editor;
        protected Action<ReportProblemAddCommentPage> _onCommentSelected;
        /// <summary>
        /// Empty string until the button is tapped, then the editor's text at that moment.
        /// </summary>
        public string Comment;

        public ReportProblemAddCommentPage(
            string Title,
            string Prompt,
            string ReportButtonTitle,
            Action<ReportProblemAddCommentPage> OnCommentSelected)
        {
            this.Title = Title;
            _onCommentSelected = OnCommentSelected;
            Comment = "";
            _editor = new OLEditor("")
            {
                HeightRequest = 150
            };

            var layout = new StackLayout();
            layout.Children.Add(new Label { Text = Prompt, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 20, FontAttributes = FontAttributes.Bold });
            layout.Children.Add(new Frame { Padding = 5, Content = _editor});
            layout.Children.Add(new Button { Text = ReportButtonTitle, Command = new Command(OnReportTapped) });
            Content = layout;
        }

        protected void OnReportTapped()
        {
            Comment = _editor.Text;

            // With no callback the tap only updates Comment.
            if (null != _onCommentSelected)
            {
                _onCommentSelected(this);
            }
        }
    }
}
