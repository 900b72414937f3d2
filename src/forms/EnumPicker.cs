/*
 * Picker over each value of the enum T with display strings from the caller. The factory finds the
 * position of the preselected value, and the constructor fills the items and selects that
 * position.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace zalraRen.forms
{
	public class EnumPicker<T> : ExtendedPicker<T>
	{
		public static EnumPicker<T> CreatePickerForEnum(string title, T selectedOption, List<string> displayOptions)
		{
			var options = new List<T>((T[])Enum.GetValues(typeof(T)));
			int selectedIndex = options.FindIndex(t => t.Equals(selectedOption));
			return new EnumPicker<T>(title, options, selectedIndex, displayOptions);
		}

		public EnumPicker(string title, IList<T> options, int selectedIndex, IList<string> displayOptions)
		{
			Title = title;
			SourceItems = options;
			// Display strings are matched to the values by position, so they must follow the order
			// of Enum.GetValues.
			SetDisplayOptions(displayOptions);
			_picker.SelectedIndex = selectedIndex;
		}
	}
}
