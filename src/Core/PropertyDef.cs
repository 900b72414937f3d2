/*
 * Maps rows of the property_defs table to property definitions and turns stored values into
 * display text. Names and descriptions go through GetLocalizedString with a key built from
 * Identifier, and fall back to the stored column. Options are loaded once from
 * property_def_options through a join table keyed by ClientId and cached in the options field.
 * That cached list then feeds OptionMaxSpecificity, GetDisplayOptions, GetOptionWithIdentifier and
 * GetDisplayValue. GetDisplayValue picks its conversion by Input first, then by PropType for list
 * inputs.
 */
using System;
using SQLite;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;

namespace zalraRen.Core
{

	[Table ("property_defs")]
	public class PropertyDef : ServerModel
	{
		[Column ("identifier")]
		public string Identifier { get; set; }

		[Column ("name")]
		public string Name { get; set; }

		[Column ("description")]
		public string Description { get; set; }

		[Column ("type")]
		public string Type { get; set; }

		[Ignore]
		public string LocalizedName {
			get {
				return GetLocalizedString (String.Format("propertydef.{0}.name", Identifier), Name);
			}
		}

		[Ignore]
		public string LocalizedDescription {
			get {
				return GetLocalizedString (String.Format("propertydef.{0}.desc", Identifier), Description);
			}
		}

		[Column ("default_value_json")]
		public string DefaultValueJson { get; set; }

		[Ignore]
		public string DefaultValueString {
			get {
				// Parses the JSON text and casts the token to a string, so a JSON string yields
				// its text; a token that is not a JValue, such as an object, gives null.
				return (string)(JToken.Parse (DefaultValueJson) as JValue);
			}
		}

		[Column ("placeholder")]
		public string Placeholder { get; set; }

		[Column ("input")]
		public string Input { get; set; }

		[Column ("prop_type")]
		public string PropType { get; set; }

		[Column ("required")]
		public bool Required { get; set; }

		[Column ("localize")]
		public bool Localize { get; set; }


		/// <summary>
		/// Null means the options are not loaded yet; once filled, the same list is returned on
		/// every later read.
		/// </summary>
		protected List<PropertyDefOption> options;
		[Ignore]
		public List<PropertyDefOption> Options {
			get { 
				if (options == null) {
					// Rows come back with the highest specificity first, so the first match in
					// GetOptionWithIdentifier favours the most specific option.
					options = MetadataDBConnection.DBConnection.Query<PropertyDefOption>("SELECT property_def_options.* FROM property_def_options INNER JOIN property_def_options_defs ON property_def_options.id = property_def_options_defs.property_def_option_id WHERE property_def_options_defs.property_def_id = ? ORDER BY specificity DESC", ClientId);
					if (options == null) {
						options = new List<PropertyDefOption>();
					}
				}
				return options;
			}
		}

		[Ignore]
		public int OptionMaxSpecificity {
			// Max throws on an empty sequence, so with no options this getter and
			// GetDisplayOptions throw rather than return zero.
			get { return Options.Max (o => o.Specificity); }
		}


		public List<PropertyDefOption> GetDisplayOptions(string selectedOptionIdentifier) {
			var maxSpecificity = OptionMaxSpecificity;
			// Keeps the selected option, every option at the top specificity and the one named
			// unknown, then sorts by SortOrder. For example, with specificities 2, 2 and 1 and the
			// selection at 1, all three survive.
			return Options.Where (option => option.Identifier == selectedOptionIdentifier || option.Specificity == maxSpecificity || option.Identifier == "unknown").OrderBy(o=>o.SortOrder).ToList ();
		}


		static public PropertyDef GetPropertyDefWithIdentifier (string identifier)
		{
			// First throws when no row matches, so an unknown identifier gives an exception rather
			// than null.
			return MetadataDBConnection.DBConnection.Where<PropertyDef> (v => v.Identifier.Equals (identifier)).First ();
		}

		public PropertyDefOption GetOptionWithIdentifier(string identifier)
		{
			PropertyDefOption output = null;

			// Returns the first option in specificity order whose Identifier equals the argument,
			// or null when none does.
			foreach (PropertyDefOption pdo in Options) {
				if (pdo.Identifier.Equals (identifier)) {
					output = pdo;
					break;
				}
			}
			return output;
		}


		protected static string[] primaryPropertyDefIdentifiers = {"name", "description", "date_verified", "country"};

		[Ignore]
		public bool IsPrimary {
			get {
				return primaryPropertyDefIdentifiers.Contains (Identifier);
			}
		}

		[Ignore]
		public bool IsAmenity {
			get {
				// A list input holding string values counts as an amenity, except
				// open_for_business, which has the same shape.
				if (Input == "list" && PropType == "string" && Identifier != "open_for_business") {
					return true; // this is an amenity of a string type
				}
				return false;
			}
		}

		/// <summary>
		/// Any option that is neither a no option nor the unknown option gets the yes icon.
		/// </summary>
		public string GetIconNameFromOption (PropertyDefOption option) {
			string iconName = "yes";
			if (option.IsNoOption) {
				iconName = "no";
			} else if (option.IsUnknownOption) {
				iconName = "unknown";
			}
			return iconName;
		}

		public string GetDisplayValue (JValue value)
		{
			// calculated value to show in the list
			var output = (string)value;

			// modify serverside value to local display
			switch (Input) {
			case "textfield":
			case "textarea":
				break;

			case "date":
				// DateTime.Parse reads the stored text, and the result is shown in the current
				// culture's short date form.
				var date = StringUtil.ParseDatabaseDateTimeString (output);
				output = date.ToShortDateString ();
				break;

			case "list":
				switch (PropType) {
				case "string":

					// For string lists the stored value is an option identifier; if no option
					// matches, the raw identifier is shown.
					var option = GetOptionWithIdentifier (output);
					if (option != null) {
						output = option.LocalizedName;
					} else {
						Console.WriteLine ("Could not find option with identifier: " + output);
					}

					break;
				case "country":
					// If the country lookup throws, the exception is logged and the raw code stays
					// as the output.
					try {
						var country = Country.GetCountryWithCode (output);
						if (country != null) {
							output = country.LocalizedName;
						}	
					} catch (Exception e) {
						ErrorUtil.LogError (e, "Caught exception retrieving country code with value: {0}", output);
					}
					break;
				}

				break;
			}
			return output;
		}
	}


}
