/*
 * Holds one selectable option of a property definition, with localized text keyed by Identifier
 * that falls back to Name or Description. Options are sorted into yes, no and unknown kinds by
 * their identifier alone.
 */
using System;

namespace zalraRen.Core
{
	public class PropertyDefOption : ServerModel
	{
		public string Identifier { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public bool Hidden { get; set; }

		public int Specificity { get; set; }

		public int SortOrder { get; set; }

		public string LocalizedName {
			get {
				return GetLocalizedString (String.Format("propertydef.option.{0}.name", Identifier), Name);
			}
		}

		public string LocalizedDescription {
			get {
				return GetLocalizedString (String.Format("propertydef.option.{0}.desc", Identifier), Description);
			}
		}

		public PropertyDefOption ()
		{
		}

		public override string ToString ()
		{
			return Name;
		}

		public bool IsNoOption {
			get { 
				// Any identifier ending in no counts, so both no and a name like wifi_no match.
				return Identifier.EndsWith ("no");
			}
		}

		public bool IsUnknownOption {
			get { 
				return Identifier.Equals("unknown");
			}
		}

		public bool IsYesOption {
			get { 
				return !IsNoOption && !IsUnknownOption;
			}
		}
	}
}
