/*
 * Builds the wizard page for one property definition. InitializeEditSection picks an input control
 * from the def's Input kind, and for lists also from its PropType, and keeps it in _keyElement.
 * SaveData then reads that control back into the place. Tapping Next calls SaveData with
 * validation through the base NextStepTapped, and leaving the page calls it without validation, so
 * typed values are kept even when the user goes back. String lists have no Next button and move on
 * as soon as a row is picked.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;
using Newtonsoft.Json.Linq;

namespace zalraRen.forms
{
	/// <summary>
	/// CreatePlaceWizard page to let the user select a property from a property def
	/// </summary>
	public class CreatePlaceWizardPagePropertyDef : CreatePlaceWizardPage
	{
		protected PropertyDef _propDef;
		/// <summary>
		/// Set in InitializeEditSection; OnAppearing and SaveData cast it by the same Input and
		/// PropType cases, so the three switches must stay in step. It stays null for input kinds
		/// with no case.
		/// </summary>
		protected View _keyElement;

		public CreatePlaceWizardPagePropertyDef(EnterPropertyStep step)
		: base(step)
		{
			_propDef = step.PropertyDef;
		}

		public override string PageTitle
		{
			get { return _propDef.LocalizedName; }
		}

        public override string GetDescription()
        {
            return _propDef.LocalizedDescription;
        }

        public override void InitializeEditSection(StackLayout s)
        {
			base.InitializeEditSection(s);

            switch (_propDef.Input)
            {
                case "textfield":
					{
						// A property with no stored value shows as empty text.
						string currentValue = (string)Place.GetPropertyValue(_propDef);
						if (currentValue == null)
							currentValue = "";

                        var e = new Entry
                        {
                            Text = currentValue,
                            Placeholder = _propDef.Placeholder,
                            Keyboard = Keyboard.Default
                        };

						s.Children.Add(e);
                        _keyElement = e;
                    }
                    break;

				case "textarea":
					{
						string currentValue = (string)Place.GetPropertyValue(_propDef);
						if (currentValue == null)
							currentValue = "";

						var e = new OLEditor(currentValue)
						{
							HeightRequest = 150
						};

						s.Children.Add(
							new Frame { 
									Padding = 5,
									Content = e
							});
						_keyElement = e;
					}
					break;

				case "date":
					{
						// Starts at the current date and time; SaveData stores whatever date is
						// picked.
						var e = new OLDatePicker(DateTime.Now);

						s.Children.Add(e);
						_keyElement = e;
					}
					break;

				case "list":
                    switch (_propDef.PropType)
                    { 
				        case "string":
                        {
							var listView = new ListView();
							var options = _propDef.GetDisplayOptions("");	// Empty string is the return value for an unselected drop

							listView.ItemTemplate=new DataTemplate(typeof(TextCell));
							listView.ItemTemplate.SetBinding(TextCell.TextProperty, "LocalizedName");
							listView.ItemTemplate.SetBinding(TextCell.DetailProperty, "LocalizedDescription");
							listView.ItemTemplate.SetValue(TextCell.TextColorProperty, ColorScheme.ListViewItemTextColor);

							listView.ItemsSource = options;
							// Picking a row stores the option's Identifier and advances at once.
							// Clearing the selection afterwards raises this event again with a
							// null item, and the null check skips that call.
							listView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => 
							{
								if (e.SelectedItem != null) 
								{
									var selectedOption = e.SelectedItem as PropertyDefOption;
									_step.Place.SetPropertyValue(_propDef, selectedOption.Identifier);
									NextStep();
									listView.SelectedItem = null;	// So when the user comes back it doesn't still appear selected
								}
							};

					        _keyElement = listView;
							s.Children.Add(_keyElement);
						}
                        break;

					case "country":
						{
							// Starts from the device's preferred country.
							var country = DevicePreferences.thePreferences.Country;
							var picker = new CountryPicker(this, country);
							_keyElement = picker;
							s.Children.Add(picker);
						}
						break;

					default:
						break;
                }	// switch propDef.PropType
                break;

				default:
                   break;

            }	// switch propDef.Input

		}

		/// <summary>
		/// String lists advance when a row is tapped, so they get no Next button.
		/// </summary>
		public override bool ShouldAddNextStepButton()
		{
			if(_propDef.Input == "list" && _propDef.PropType == "string")
				return false;

			return true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Only the text inputs take focus, so the user can start typing at once.
			switch (_propDef.Input)
			{
				case "textfield":
				case "textarea":
					_keyElement.Focus();
					break;
				default:
					break;

			}
		}

		/// <summary>
		/// Each value is written to the place before it is checked, so an invalid entry is still
		/// kept. For example, a textfield holding "ab" is 2 characters, below the minimum of 3, so
		/// valid becomes false, an error is shown and NextStepTapped does not advance. A textarea
		/// needs 40 characters.
		/// </summary>
		protected override bool SaveData(bool validate)
		{
			bool valid = base.SaveData(validate);
            switch (_propDef.Input)
            {
                case "textfield":
					{
						var e = _keyElement as Entry;

						_step.Place.SetPropertyValue(_propDef, e.Text);
						if (validate)
						{
							const int minStringLen = 3;
							if (!StringUtil.IsValidString(e.Text, minStringLen))
							{
								string error = string.Format("Please enter a value with at least {0} characters", minStringLen);
								valid = false;
								ContentPageHelpers.ShowValidationErrorForView(this, error, e);
							}
						}
					}
                    break;
				case "textarea":
					{
						var e = _keyElement as Editor;

						_step.Place.SetPropertyValue(_propDef, e.Text);
						if (validate)
						{
							const int minStringLen = 40;
							if (!StringUtil.IsValidString(e.Text, minStringLen))
							{
								string error = string.Format("Please enter a value with at least {0} characters", minStringLen);
								valid = false;
								ContentPageHelpers.ShowValidationErrorForView(this, error, e);
							}
						}
					}
					break;
				case "list":
					{
						switch(_propDef.PropType)
						{
							case "string":
								{
									//we use a listview for string lists
								}
								break;

							case "country":
								{
									var picker = _keyElement as CountryPicker;
									// The country is stored even when it is null; only a validated
									// save rejects a null country.
									_step.Place.Country = picker.SelectedCountry;

									if (validate && picker.SelectedCountry == null)
									{
										valid = false;
										ContentPageHelpers.ShowValidationErrorForView (this, "Please select a country!", picker);
									}
                                }
								break;
						}
					}
					break;

				case "date":
					{
						var dp = _keyElement as DatePicker;
						DateTime userSelectedTime = dp.Date;
						_step.Place.SetPropertyValue(_propDef, userSelectedTime);
					}
					break;
				default:
                break;

            }	// switch propDef.Input
			return valid;
		}

		#region Private Methods

		/// <summary>
		/// Keyboard done actions go through the same validated path as the Next button.
		/// </summary>
		protected void OnMultilineDoneTapped()
		{
			NextStepTapped();
		}

		protected void OnEntryDoneTapped()
		{
			NextStepTapped();
		}

		#endregion

	}
}
