/*
 * A place created on this device and kept in the local_places SQLite table. Coordinates and the
 * category id are columns, while name, country and every category-defined property live in a JSON
 * object that is parsed lazily from PropertiesBlob and written back only by Save. Assigning
 * PlaceCategory rebuilds that object from the category's PropertyDefs, so it must come before any
 * other property writes. SetSynchronizePayload and FromJSON write and read the same shape for
 * server sync.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SQLite;

namespace zalraRen.Core
{
	[Table("local_places")]
	public class LocalPlace : LocalModel, IPlace, ILocation
	{
#region Static Methods
		public static LocalPlace GetPlaceWithGuid(Guid guid)
		{
			return LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalPlace>(guid);
		}

		/// <summary>
		/// Something has downloaded a new database from the server.
		/// Clean up any local models that now have server-ids.
		/// </summary>
		public static void NewServerDatabaseDownloaded()
		{
			// Guids go into one list so the matching server places come back from a single query,
			// and the dictionary maps each match to its local copy. With a duplicate ClientGuid,
			// only the last such place is deleted.
			List<LocalPlace> localPlaces = LocalModelDBConnection.DBConnection.GetAll<LocalPlace>();
			Dictionary<Guid, LocalPlace> lookup = new Dictionary<Guid, LocalPlace>();
			List<Guid> guids = new List<Guid>();
			foreach (LocalPlace lm in localPlaces)
			{
				lookup[lm.ClientGuid] = lm;
				guids.Add(lm.ClientGuid);
			}
			
			// We have to delete the local place, since it will be downloaded now from the server
			List<Place> places = Place.GetPlacesWithGuids(guids);
			foreach (Place place in places)
			{
				lookup[place.Guid].Delete();
			}
		}
#endregion

		[Ignore]
		public string IdString
		{
			get
			{
				// For example "LocalPlace:12" when ClientId is 12; a subclass shows its own type
				// name.
				return string.Format("{0}:{1}", GetType().Name, ClientId);
			}
		}

		[Ignore]
		public string Name
		{
			get
			{
				// Read from the JSON properties rather than a column; a missing key gives null.
				return (string)Properties["name"];
			}
		}

		[Ignore]
		public bool Deleted
		{
			get
			{
				return false;
			}
		}

		[Ignore]
		public string Description
		{
			get
			{
				return (string)Properties["description"];
			}
		}

		/// <summary>
		/// Only the in-memory JSON changes; Save writes it to the database.
		/// </summary>
		public void UpdateDescription(string newDesc)
		{
			Properties["description"] = new JValue(newDesc);
		}

		[Ignore]
		public DateTime DateVerified
		{
			get
			{
				return StringUtil.ParseDatabaseDateTimeString((string)Properties["date_verified"]);
			}
		}

		[Ignore]
		public bool IsLocal
		{
			get
			{
				return true;
			}
		}

		[Ignore]
		public Guid Guid
		{
			get
			{
				return ClientGuid;
			}
		}

		protected Country country;
		[Ignore]
		public Country Country
		{
			get
			{
				// The lookup runs only while nothing is cached and the stored code has exactly
				// three characters. The empty string written for a null country leaves the result
				// null, so it is rechecked on every read.
				if (country == null)
				{
					string countryCode = (string)Properties["country"];
					if (countryCode != null && countryCode.Length == 3)
					{
						country = Country.GetCountryWithCode(countryCode);
					}
				}
				return country;
			}
			set
			{
				country = value;
				if (value != null)
				{
					Properties["country"] = new JValue(value.Code);
				}
				else
				{
					Properties["country"] = new JValue("");
				}
			}
		}
		[Column("place_category_id")]
		public int PlaceCategoryId { get; set; }

		protected PlaceCategory placeCategory;
		[Ignore]
		public PlaceCategory PlaceCategory
		{
			get
			{
				if (placeCategory == null)
				{
					// If the id matches no category, the error is logged and the "other" category
					// is cached instead. PlaceCategoryId keeps the unmatched id, so the row still
					// saves that id.
					try
					{
						placeCategory = PlaceCategory.GetPlaceCategoryWithId(PlaceCategoryId);
					}
					catch (Exception e)
					{
						Console.WriteLine("Couldn't find category for place '{0}' with id: {1}", Name, PlaceCategoryId);
						ErrorUtil.LogError(e, "Couldn't find category with id: {0}", PlaceCategoryId);
						placeCategory = PlaceCategory.GetCategoryWithIdentifier("other");
					}
				}
				return placeCategory;
			}
			set
			{
				// The field is assigned before ReloadPropertyForCategory so that its PlaceCategory
				// read returns the new category. The value must not be null, since its
				// ServerModelId is read.
				placeCategory = value;
				PlaceCategoryId = value.ServerModelId;
				ReloadPropertyForCategory();
			}
		}


		[Ignore]
		public Blog ContributedBy
		{
			get
			{
				return null;
			}
		}

#region Local stuff
		public static List<LocalPlace> GetLocalPlacesInBounds(double minLat, double minLng, double maxLat, double maxLng, int maxCount = 0, PlaceFilter filter = null)
		{
			return LocalModelDBConnection.DBConnection.GetPlacesInBounds(minLat, minLng, maxLat, maxLng, maxCount, filter);
		}

		[Ignore]
		public List<LocalCheckIn> LocalCheckIns
		{
			get
			{
				return LocalCheckIn.LocalCheckInsWithPlaceGuid(this.Guid);
			}
		}

		[Ignore]
		public LocalCheckIn FirstLocalCheckIn
		{
			get
			{
				// Picks the smallest When; on ties the earlier entry stays, and an empty list
				// gives null.
				List<LocalCheckIn> lcis = LocalCheckIns;
				LocalCheckIn first = null;
				foreach (LocalCheckIn lci in lcis)
				{
					if (first == null || (lci != null && lci.When < first.When))
					{
						first = lci;
					}
				}
				return first;
			}
		}

		[Ignore]
		public List<ICheckIn> CheckIns
		{
			get
			{
				List<ICheckIn> checkIns = new List<ICheckIn>(LocalCheckIns);
				checkIns.Sort(CheckInExtensions.CompareCheckIns);
				return checkIns;
			}
		}

		[Ignore]
		public string LocationString
		{
			get
			{
				return GpsUnits.LocationString(this);
			}
		}

		/// Location implementation start

		[Column("latitude")]
		public double Latitude { get; set; }
		[Column("longitude")]
		public double Longitude { get; set; }
		[Column("altitude")]
		public double Altitude { get; set; }
		[Column("horizontal_accuracy")]
		public double HorizontalAccuracy { get; set; }
		[Column("vertical_accuracy")]
		public double VerticalAccuracy { get; set; }

		/// Location implementation end

		[Column("revision")]
		public int Revision { get; set; }

		[Column("properties_blob")]
		public byte [] PropertiesBlob { get; set; }
		protected JObject properties = null;
		[Ignore]
		public JObject Properties
		{
			get
			{
				// The blob must hold JSON by the first read, unless ReloadPropertyForCategory has
				// already set the field.
				if (properties == null)
				{
					string propertiesString = System.Text.Encoding.UTF8.GetString(PropertiesBlob);
					properties = JObject.Parse(propertiesString);
				}

				return properties;
			}
		}

		[Ignore]
		public bool AppliedCorrections { get; set; }

		[Ignore]
		public int PhotoCount {
			get
			{
				Console.WriteLine("LocalPlace:PhotoCount - not implemented yet");
				return 0;
			}
		}

		public LocalPlace()
		{
		}

		public LocalPlace(IPlace place)
		{
			// Setting the category first builds the JSON properties from its defaults, so the
			// Country setter and SetPropertyValue calls below never parse the still-empty
			// PropertiesBlob.
			PlaceCategory = place.PlaceCategory;
			Country = place.Country;
			Latitude = place.Latitude;
			Longitude = place.Longitude;
			Altitude = place.Altitude;
			SetClientId(place.ClientId);
			// Identity is copied from the source place, so a local copy keeps the source's Guid,
			// which is the key NewServerDatabaseDownloaded matches on.
			ClientGuid = place.Guid;
			ServerModelId = place.ServerModelId;

			// Setup our properties from the base place
			foreach (PropertyDef propDef in place.PlaceCategory.PropertyDefs)
			{
				JValue val = place.GetPropertyValue(propDef);
				SetPropertyValue(propDef, val);
			}
		}

		public override void Save()
		{
			// Properties must be serialized into the blob column before the base save writes the
			// row, or JSON edits made since loading would be lost.
			PropertiesBlob = StringUtil.ConvertToUTF8(Properties.ToString());
			base.Save();
		}

		protected void ReloadPropertyForCategory()
		{
			// If our properties don't actually exist for this category, we need to
			// create the defaults. This could happen on a category change, or because
			// we changed the definition of our category.
			List<PropertyDef> propDefs = PlaceCategory.PropertyDefs;
			// Builds a fresh object holding only the new category's keys, so values for other keys
			// are dropped. Old values are read from the field, not Properties, so an unparsed blob
			// is never touched. For example, with defs name and opened of type date, name keeps
			// its old value if present, opened becomes the current time even if it had one, and
			// any other def gets its parsed DefaultValueJson, which becomes null if it isn't a
			// scalar.
			JObject newProperties = new JObject();
			foreach (PropertyDef propDef in propDefs)
			{
				JValue val = null;
				if (propDef.PropType == "date")
				{
					// Always save now as the date for local places
					val = new JValue(StringUtil.DateTimeToDatabaseString(DateTime.Now));
				}
				else if (properties != null && properties[propDef.Identifier] != null)
				{
					val = properties[propDef.Identifier] as JValue;
				}
				else
				{
					val = JToken.Parse(propDef.DefaultValueJson) as JValue;
				}
				newProperties[propDef.Identifier] = val;
			}

			this.properties = newProperties;
		}

		public JValue GetPropertyValue(PropertyDef propDef)
		{
			// Every read first calls PlaceExtensions.ApplyCorrections on this place, then returns
			// the stored value, or null when the key is missing.
			PlaceExtensions.ApplyCorrections(this);

			return Properties[propDef.Identifier] as JValue;
		}

		public void SetPropertyValue(PropertyDef propDef, JValue value)
		{
			// Writes straight into the JSON without checking that the key belongs to the current
			// category; the typed overloads below wrap their value in a JValue the same way.
			Properties[propDef.Identifier] = value;
		}

		public void SetPropertyValue(PropertyDef propDef, bool value)
		{
			Properties[propDef.Identifier] = new JValue(value);
		}

		public void SetPropertyValue(PropertyDef propDef, double value)
		{
			Properties[propDef.Identifier] = new JValue(value);
		}

		public void SetPropertyValue(PropertyDef propDef, string value)
		{
			Properties[propDef.Identifier] = new JValue(value);
		}
		
		public void SetPropertyValue(PropertyDef propDef, Country value)
		{
			if (value != null)
			{
				Properties[propDef.Identifier] = new JValue(value.Code);
			}
			else
			{
				Properties[propDef.Identifier] = new JValue("");
			}
		}
		
		public void SetPropertyValue(PropertyDef propDef, DateTime value)
		{
			Properties[propDef.Identifier] = new JValue(StringUtil.DateTimeToDatabaseString(value));
		}

		[Ignore]
		public double DistanceFromCurrentLocation
		{
			get
			{
				return Location.DistanceFromCurrentLocation(this);
			}
		}

		[Ignore]
		public string DistanceFromCurrentLocationString
		{
			get
			{
				return Location.DistanceFromCurrentLocationString(this);
			}
		}

		[Ignore]
		public string DistanceAndBearingFromCurrentLocationString
		{
			get
			{
				// Distance text followed by the compass word for this place's direction as seen
				// from the current location.
				return string.Format("{0} {1}", Location.DistanceFromCurrentLocationString(this), Location.BearingFromCurrentLocation(this));
			}
		}

		/// <summary>
		/// Override this function to turn our current state into a JSON object
		/// that can be uploaded to the server to synchronize with.
		/// </summary>
		/// <param name="payload">Payload.</param>
		protected override void SetSynchronizePayload(JObject payload)
		{
			base.SetSynchronizePayload(payload);

			// The category is sent by identifier, and property values come through
			// GetPropertyValue, so corrections are applied before sending.
			payload["category"] = PlaceCategory.Identifier;
			payload["latitude"] = Latitude;
			payload["longitude"] = Longitude;
			payload["altitude"] = Altitude;

			// And finally, set any extra properties in the category
			foreach (PropertyDef propDef in PlaceCategory.PropertyDefs)
			{
				payload[propDef.Identifier] = GetPropertyValue(propDef);
			}
		}

		public override void FromJSON(JObject json)
		{
			base.FromJSON(json);
			// Setting the category first rebuilds the properties with defaults. Each def is then
			// overwritten from the JSON, and a missing key leaves a null value.
			PlaceCategory = PlaceCategory.GetCategoryWithIdentifier((string)json["category"]);
			Latitude = (double)json["latitude"];
			Longitude = (double)json["longitude"];
			Altitude = (double)json["altitude"];

			// Note: We don't have date_verified as a "real property" so we don't save it off here!

			foreach (PropertyDef propDef in PlaceCategory.PropertyDefs)
			{
				SetPropertyValue(propDef, (JValue)json[propDef.Identifier]);
			}
		}

		public override void Delete()
		{
			base.Delete();
		}

#endregion
	}
}
