/*
 * Maps a category row from the metadata database table place_categories and derives presentation
 * data from it. Icon names are built from Icon, and image streams or sources come from the Icon
 * helpers, which fall back to bundled files. Localized text falls back to the stored Name and
 * Description. The static members query MetadataDBConnection. PropertyDefs is loaded once per
 * instance and searched in order by PropertyDefWithIdentifier.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.IO;
using System.Linq;
using SQLite;

namespace zalraRen.Core
{
	[Table ("place_categories")]
	public class PlaceCategory : ServerModel
	{
		[Column ("identifier")]
		public string Identifier { get; set; }

		[Column ("name")]
		public string Name { get; set; }

		[Column ("description")]
		public string Description { get; set; }

		[Column ("places_count")]
		public int PlacesCount { get; set; }

		[Column ("icon")]
		public string Icon { get; set; }

		[Column("sort_order")]
		public int SortOrder { get; set; }

		[Column ("add_warning")]
		public string AddWarning { get; set; }

		protected string FallbackMapIconPath
		{
			get
			{
				// Path.Combine uses the platform separator, giving
				// icons/place_category/medium/other.png on Android.
				return Path.Combine("icons", "place_category", "medium", "other.png");
			}
		}

		protected string SmallFallbackMapIconPath
		{
			get
			{
				return Path.Combine("icons", "place_category", "small", "other.png");
			}
		}

		[Ignore]
		public string IconIdentifier
		{
			get
			{
				// For Icon "cafe" this gives "place_category_icons/medium/cafe.png", and
				// IconPinIdentifier gives "place_category_icons/medium/cafe-pin.png".
				return string.Format("place_category_icons/medium/{0}.png", this.Icon);
			}
		}

		[Ignore]
		public string IconPinIdentifier
		{
			get
			{
				return string.Format("place_category_icons/medium/{0}-pin.png", this.Icon);
			}
		}

		public Stream MapIconImageStream
		{
			get
			{
				// The map stream uses the medium fallback, while IconImageSource uses
				// FallbackIconPath, which has no size folder.
				return zalraRen.Core.Icon.GetIconStream(this.IconIdentifier, this.FallbackMapIconPath);
			}
		}

		[Ignore]
		public string LocalizedName
		{
			get
			{
				// For Identifier "park" the key is "placecategory.park.name". When that key is
				// missing, the stored Name is returned.
				return GetLocalizedString(string.Format("placecategory.{0}.name", Identifier), Name);
			}
		}

		[Ignore]
		public string LocalizedDescription
		{
			get
			{
				return GetLocalizedString(string.Format("placecategory.{0}.desc", Identifier), Description);
			}
		}

		protected string FallbackIconPath
		{
			get
			{
				return Path.Combine ("icons", "place_category", "other.png");
			}
		}

		public ImageSource IconImageSource {
			get {
				return zalraRen.Core.Icon.GetIconImageSource (this.IconIdentifier, this.FallbackIconPath);
			}
		}

		protected List<PropertyDef> _propertyDefs;

		public static PlaceCategory GetPlaceCategoryWithId(int serverId)
		{
			return MetadataDBConnection.DBConnection.GetModelWithServerId<PlaceCategory>(serverId);
		}

		public static List<PlaceCategory> PlaceCategories {
			get {
				// Reads every row and sorts by ascending SortOrder on each access, returning a new
				// list each time.
				return MetadataDBConnection.DBConnection.GetAll<PlaceCategory>().OrderBy (o => o.SortOrder).ToList ();
			}
		}

        public static int PlaceCategoriesCount
        {
            get
            {
                return MetadataDBConnection.DBConnection.Count<PlaceCategory>();
            }
        }

		public static PlaceCategory GetCategoryWithIdentifier(string identifier)
		{
			return MetadataDBConnection.DBConnection.GetPlaceCategoryWithIdentifier(identifier);
		}

		// List of validation metadata for properties that belong to this category
		[Ignore]
		public List<PropertyDef> PropertyDefs {
			get
			{
				if (this._propertyDefs == null)
				{
					// Looked up by ClientId, the local row id, not ServerModelId. The result is
					// cached for the life of this instance.
					this._propertyDefs = MetadataDBConnection.DBConnection.GetPropertyDefsForPlaceCategory (ClientId);
				}
				return this._propertyDefs;
			}
		}

		public PlaceCategory ()
		{

		}

		// Returns validation metadata for a property of this category
		public PropertyDef PropertyDefWithIdentifier(string identifier)
		{
			// Linear search that returns the first definition with a matching identifier, or null
			// if none matches.
			PropertyDef propertyDef = null;
			foreach (var p in PropertyDefs)
			{
				if (p.Identifier == identifier)
				{
					propertyDef = p;
					break;
				}
			}
			return propertyDef;
		}
	}
}
