/*
 * Asks for a date for a problem report with a prompt, a date picker that starts at the current
 * date and time, and a button that passes the picked date to the callback.
 */
using System;
using zalraRen.Core;
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class ReportProblemSelectDatePage : OLContentPage
    {
        protected OLDatePicker _datePicker;
        protected Action<DateTime> _onDateTimeSelected;
        public ReportProblemSelectDatePage(
            string Title,
            string Prompt,
            string ReportButtonTitle,
            Action<DateTime> OnDateSelected)
        {
            this.Title = Title;
            _onDateTimeSelected = OnDateSelected;
            _datePicker = new OLDatePicker(DateTime.Now);

            var layout = new StackLayout();
            layout.Children.Add(new Label { Text = Prompt, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize=20, FontAttributes=FontAttributes.Bold });
            layout.Children.Add(_datePicker);
            layout.Children.Add(new Button { Text = ReportButtonTitle, Command = new Command(OnReportTapped) });
            Content = layout;
        }

        /// <summary>
        /// Reads the picker's Date at tap time, so the callback gets the value shown then; with no
        /// callback the tap does nothing.
        /// </summary>
        protected void OnReportTapped()
        {
            if (null != _onDateTimeSelected)
            {
                _onDateTimeSelected(_datePicker.Date);
            }
        }
    }
}
