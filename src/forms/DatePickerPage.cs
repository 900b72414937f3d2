/*
 * Page that lets the user pick a date, starting from a given value; Save reads the picker, passes
 * the date to the optional callback and pops the page.
 */
using System;
using Xamarin.Forms;

namespace zalraRen.forms
{
	public class DatePickerPage : OLContentPage
	{
		protected DateTime _when;
		protected Action<DateTime> _dateTimeSelected;
		protected DatePicker _datePicker;

		public DatePickerPage(DateTime when, Action<DateTime> dateTimeSelected)
		{
			_when = when;
			_dateTimeSelected = dateTimeSelected;
			_datePicker = new OLDatePicker(_when);

			var stack = new StackLayout();
			stack.Children.Add(new Label { Text = "Select a date:" });
			stack.Children.Add(_datePicker);
			stack.Children.Add(new Button()
			{
				Text = "Save",
				Command = new Command(OnSaveTapped)
			});

			Content = stack;
		}

		public void OnSaveTapped()
		{
			_when = _datePicker.Date;
			// A null callback just skips notification; the page still pops.
			if (_dateTimeSelected != null)
			{
				_dateTimeSelected(_when);
			}
			Navigation.PopAsync();
		}
	}
}
