/*
 * Base page for creating or editing a place. LoadPage builds a scrolling form from the place's
 * category and registers each editor it creates in a map keyed by property identifier. Changing
 * the category rebuilds only the secondary editors, after first writing the current editor values
 * back to the place. Saving copies each mapped editor's value into the place and validates it
 * before calling the save hooks. Location updates run only while the page is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using zalraRen.Core;
using Newtonsoft.Json.Linq;

namespace zalraRen.forms
{
	public abstract class EditPlacePage : OLContentPage
	{
		protected LocalPlace _place;
		/// <summary>
		/// Maps a property identifier to its editor view; SaveProperties reads values from it and
		/// ValidatePlace finds error targets in it.
		/// </summary>
		protected Dictionary<string, View> _propertyViewMap;
		protected GPSView _gpsView;
		protected StackLayout _primaryPropertiesSection;
		protected StackLayout _secondaryPropertiesSection;

		public abstract string ScreenTitle { get; }
		public abstract string SaveSectionTitle { get; }
		public abstract string SaveButtonTitle { get; }


		public EditPlacePage(LocalPlace place)
		{
			// ScreenTitle overrides are read here in the base constructor, before subclass
			// constructors run, so they must not depend on subclass fields.
			Title = ScreenTitle;
			_place = place;

			_propertyViewMap = new Dictionary<string, View>();
		}

		/// <summary>
		/// Must be called after construction, since the constructor builds no content.
		/// </summary>
		public virtual void LoadPage()
		{
			_gpsView = GPSSection();
			_primaryPropertiesSection = PrimaryPropertiesSection();
			_secondaryPropertiesSection = SecondaryPropertiesSection();

			var stack = new StackLayout()
			{
				Children = {
					_gpsView,
					_primaryPropertiesSection,
					_secondaryPropertiesSection,
				}
			};

			// Optional sections follow the properties in the order rating, images, create; a hook
			// that returns null leaves its section out.
			View ratingSection = RatingSection();
			if (ratingSection != null)
			{
				stack.Children.Add(ratingSection);
			}

			View addImagesSection = AddImagesSection();
			if (addImagesSection != null)
			{
				stack.Children.Add(addImagesSection);
			}

			View createSection = CreateSection();
			if (createSection != null)
			{
				stack.Children.Add(createSection);
			}

			Content = new ScrollView()
			{
				Content = stack
			};
		}

		protected virtual GPSView GPSSection()
		{
			return new GPSView(this, new GPSView.LocationChangedDelegate(OnLocationChanged), _place);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// _gpsView stays null until LoadPage runs, so appearing before then starts no location
			// updates.
			if (_gpsView != null)
			{
				_gpsView.StartListeningToLocation();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (_gpsView != null)
			{
				_gpsView.StopListeningToLocation();
			}
		}

		protected virtual StackLayout PrimaryPropertiesSection()
		{
			var section = new StackLayout()
			{
				Children = { new Label { Text = "Primary Properties:" } }
			};

			var categoryPicker = new PlaceCategoryPicker(_place.PlaceCategory);
			categoryPicker.SelectedItemChanged += (object sender, PlaceCategory c) =>
			{
				OnPlaceCategoryChanged(c);
			};
			section.Children.Add(categoryPicker);

			// Only primary properties are built here; the rest come from
			// SecondaryPropertiesEditors, and these primary editors survive category changes.
			foreach (PropertyDef propDef in _place.PlaceCategory.PropertyDefs)
			{
				if (propDef.IsPrimary)
				{
					View editor = CreateEditorForProperty(propDef);
					if (editor != null)
					{
						section.Children.Add(editor);
					}
				}
			}

			return section;
		}

		protected virtual void OnPlaceCategoryChanged(PlaceCategory category)
		{
			// Values are written to the place before their views are dropped, so input typed under
			// the old category is kept.
			SaveProperties();

			// we need to remove the secondary properties from our map
			// before changing the category
			foreach (PropertyDef propDef in _place.PlaceCategory.PropertyDefs)
			{
				if (!propDef.IsPrimary)
				{
					// Identifiers come from the old category's definitions, because the category
					// is only replaced below; stale keys would make CreateEditorForProperty fail
					// on duplicates.
					_propertyViewMap.Remove(propDef.Identifier);
				}
			}

			_place.PlaceCategory = category;
			// Only the secondary section is rebuilt, and its first child is again the notice
			// label.
			_secondaryPropertiesSection.Children.Clear();
			foreach (View editor in SecondaryPropertiesEditors())
			{
				_secondaryPropertiesSection.Children.Add(editor);
			}
		}

		protected virtual List<View> SecondaryPropertiesEditors()
		{
			var propertyEditors = new List<View>(20);

			// add a little notice
			propertyEditors.Add(new Label()
			{
				Text = @"Note: Text in red indicates fields that can be more specific",
				TextColor = Color.Gray
			});

			foreach (PropertyDef propDef in _place.PlaceCategory.PropertyDefs)
			{
				if (!propDef.IsPrimary)
				{
					View editor = CreateEditorForProperty(propDef);
					if (editor != null)
					{
						propertyEditors.Add(editor);
					}
				}
			}
			return propertyEditors;
		}

		protected virtual StackLayout SecondaryPropertiesSection()
		{
			var section = new StackLayout();
			foreach (View editor in SecondaryPropertiesEditors())
			{
				section.Children.Add(editor);
			}
			return section;
		}

		protected virtual View RatingSection()
		{
			return null;
		}

		protected virtual View AddImagesSection()
		{
			return null;
		}

		protected virtual View CreateSection()
		{
			var stack = new StackLayout()
			{
				Children = {
					new Label()
					{
						Text = SaveSectionTitle
					},
					new Button()
					{
						Text = SaveButtonTitle,
						Command = new Command(OnSaveTapped)
					}
				}
			};
			return stack;
		}

		protected virtual bool ShouldCreateEditorForProperty(PropertyDef propDef)
		{
			// The attribution property never gets an editor or a map entry, so SaveProperties
			// never writes it.
			if (propDef.Identifier == "attribution")
			{
				return false;
			}

			return true;
		}

		protected View CreateEditorForProperty(PropertyDef propDef)
		{
			View customView = null;
			View editor = null;

			if (!ShouldCreateEditorForProperty(propDef))
			{
				return null;
			}

			// Text fields and dates are wrapped in a labelled stack and text areas in a padded
			// frame; list pickers carry their own title and are returned as they are.
			switch (propDef.Input)
			{
				case "textfield":
				{
					var entryEditor = new Entry()
					{
						Text = (string)_place.GetPropertyValue(propDef),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Placeholder = propDef.Placeholder
					};

					editor = entryEditor;

					// stack with label
					var stack = new StackLayout();
					stack.Children.Add(new Label()
					{
						Text = propDef.LocalizedName + ":"
					});
					stack.Children.Add(editor);
					customView = stack;
					break;
				}
				case "textarea":
				{
					var textAreaEditor = new OLEditor((string)_place.GetPropertyValue(propDef));
					editor = textAreaEditor;

					// frame with padding
					var frame = new Frame()
					{
						Padding = 5,
						Content = editor
					};
					customView = frame;
					break;
				}
				case "date":
				{
					// The place holds a database date string here, while SaveProperties later
					// writes back the picker's DateTime.
					var dateEditor = new OLDatePicker(StringUtil.ParseDatabaseDateTimeString((string)_place.GetPropertyValue(propDef)));
					editor = dateEditor;

					// stack with label
					var stack = new StackLayout();
					stack.Children.Add(new Label() { Text = propDef.LocalizedName });
					stack.Children.Add(editor);
					customView = stack;
					break;
				}
				case "list":
				{
					switch (propDef.PropType)
					{
						case "string":
						{
							string selectedIdentifier = (string)_place.GetPropertyValue(propDef);
							editor = new PropertyDefPicker(propDef, selectedIdentifier);
							break;
						}
						case "country":
						{
							// The country picker is seeded from the place's Country rather than
							// the property value, and SaveProperties writes it back to Country.
							editor = new CountryPicker(this, _place.Country);
							break;
						}
					}
					break;
				}
			}

			// Dictionary.Add throws if the identifier is already mapped, so a property can be
			// built only once until its entry is removed.
			_propertyViewMap.Add(propDef.Identifier, editor);
			// Subclasses receive the bare editor, not the label stack or frame that wraps it.
			CreatedEditorForProperty(propDef, editor);

			if (customView == null)
			{
				customView = editor;
			}

			return customView;
		}

		protected virtual void CreatedEditorForProperty(PropertyDef propDef, View editor)
		{
		}

		protected virtual Task<bool> ValidatePlace()
		{
			bool isValid = true;

			// The checks run in the order name, description, country and stop at the first
			// failure, so each save shows at most one error. For example, a valid name with a
			// short description reports only the description.
			if (!StringUtil.IsValidString(_place.Name, Place.MIN_PLACE_NAME_LENGTH))
			{
				string errorMessage = string.Format("Please enter a name with at least {0} characters", Place.MIN_PLACE_NAME_LENGTH);
				// The name, description and country editors must be in the map, because their
				// views are looked up by identifier to mark the error.
				ContentPageHelpers.ShowValidationErrorForView(this, errorMessage, _propertyViewMap["name"]);
				isValid = false;
			}
			else if (!StringUtil.IsValidString(_place.Description, 40))
			{
				string errorMessage = string.Format("Please enter a description with at least {0} characters", 40);
				ContentPageHelpers.ShowValidationErrorForView(this, errorMessage, _propertyViewMap["description"]);
				isValid = false;
			}
			else if (_place.Country == null)
			{
				ContentPageHelpers.ShowValidationErrorForView(this, "Please select a Country.", _propertyViewMap["country"]);
				isValid = false;
			}

			// Returned as a completed task so that overrides can validate asynchronously.
			return Task.FromResult(isValid);
		}

		protected virtual void SaveProperties()
		{
			// iterate over editors and save values...
			foreach (KeyValuePair<string, View> entry in _propertyViewMap)
			{
				// The definition is looked up by identifier alone, not through the current
				// category.
				PropertyDef propDef = PropertyDef.GetPropertyDefWithIdentifier(entry.Key);
				View editor = entry.Value;

				switch (propDef.Input)
				{
					case "textfield":
					{
						var textField = editor as Entry;
						_place.SetPropertyValue(propDef, textField.Text);
						break;
					}
					case "textarea":
					{
						var textArea = editor as Editor;
						_place.SetPropertyValue(propDef, textArea.Text);
						break;
					}
					case "date":
					{
						var datePicker = editor as DatePicker;
						_place.SetPropertyValue(propDef, datePicker.Date);
						break;
					}
					case "list":
					{
						switch (propDef.PropType)
						{
							case "string":
							{
								var listValuePicker = editor as PropertyDefPicker;
								PropertyDefOption selectedValue = listValuePicker.SelectedItem;
								// Stores the option's identifier, the same form PropertyDefPicker
								// is seeded with.
								_place.SetPropertyValue(propDef, selectedValue.Identifier);
								break;
							}
							case "country":
							{
								var countryPicker = editor as CountryPicker;
								_place.Country = countryPicker.SelectedCountry;
								break;
							}
						}
						break;
					}
				}
			}
		}

		protected virtual void SavePlace()
		{
		}


		protected virtual void OnPlaceSaved()
		{
		}

		protected virtual async void OnSaveTapped()
		{
			// Editor values are copied into the place first, so validation checks what is on
			// screen.
			SaveProperties();

			if (await ValidatePlace())
			{
				// SavePlace and OnPlaceSaved do nothing here; subclasses supply them, and they run
				// only after validation succeeds.
				SavePlace();
				OnPlaceSaved();
			}
		}

		protected virtual void OnLocationChanged(ILocation newLocation)
		{
		}
	}
}
