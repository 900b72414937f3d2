/*
 * Picker over a property definition's display options. Its title turns black when the selected
 * option's Specificity exceeds 1 and red otherwise, and the colour is refreshed on every selection
 * change.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{
	public class PropertyDefPicker : ExtendedPicker<PropertyDefOption>
	{
		private PropertyDef _propDef;

		public PropertyDefPicker(PropertyDef propDef, string selectedIdentifier)
		{
			_propDef = propDef;
			List<PropertyDefOption> displayOptions = _propDef.GetDisplayOptions(selectedIdentifier);
			_sourceItems = displayOptions;

			Title = propDef.LocalizedName + ":";
			SetDisplayOptions(_sourceItems.Select(prop => prop.LocalizedName));
			// Setting the index runs the base handler, which fills _selectedItem and calls the
			// override below, so the item is already set when RefreshTitleLabelColor runs.
			_picker.SelectedIndex = displayOptions.FindIndex(t => t.Identifier.Equals(selectedIdentifier));

			RefreshTitleLabelColor();
		}

		protected void RefreshTitleLabelColor()
		{
			if (_selectedItem.Specificity > 1)
			{
				_titleLabel.TextColor = Color.Black;
			}
			else
			{
				_titleLabel.TextColor = Color.Red;
			}
		}

		protected override void SelectedItemDidChange()
		{
			base.SelectedItemDidChange();

			RefreshTitleLabelColor();
		}
	}
}
