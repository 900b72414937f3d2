/*
 * Maps a place row in the SQLite table places and exposes its related data. Country, contributor,
 * the Properties JSON and the check-in list are each cached in a protected field on first read.
 * PlaceCategory, LocalCheckIns and the distance values are recomputed on every read.
 * SetPropertyValue and GetPropertyValue send a property definition's identifier either to a
 * dedicated column or into the Properties JSON object. The static helpers pass queries straight to
 * PlacesDBConnection.DBConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SQLite;

namespace zalraRen.Core
{
	[Table("places")]
	public class Place : ServerModel, IPlace, ILocation
	{
		[Indexed, Column("guid")]
		public Guid Guid { get; set; }

		/// <summary>
		/// Always false for Place. [Ignore] keeps it, and the other computed members, out of the
		/// table.
		/// </summary>
		[Ignore]
		public bool IsLocal
		{
			get
			{
				return false;
			}
		}

		[Column("name")]
		public string Name { get; set; }

		[Column("deleted")]
		public bool Deleted { get; set; }

		[Column("description")]
		public string Description { get; set; }

		[Column("date_verified")]
		public DateTime DateVerified { get; set; }

		[Column("country_server_id")]
		public int CountryServerId { get; set; }

		/// <summary>
		/// The getter reloads only when the cached field is null, so after the setter receives
		/// null, the next read looks up country id 0.
		/// </summary>
		[Ignore]
		public Country Country
		{
			get
			{
				if (this.country == null)
				{
					this.country = Country.GetCountryWithId(this.CountryServerId);
				}
				return this.country;
			}
			set
			{
				this.country = value;
				// Keeps the stored column in step with the cached object: null gives 0, and
				// anything else gives its ServerModelId.
				this.CountryServerId = value == null ? 0 : value.ServerModelId;
			}
		}

		[Column("blog_server_id")]
		public int BlogServerId { get; set; }

		/// <summary>
		/// Loaded once from BlogServerId. A later change to BlogServerId does not refresh a
		/// contributor that was already read.
		/// </summary>
		[Ignore]
		public Blog ContributedBy
		{
			get
			{
				if (this.contributor == null)
				{
					this.contributor = Blog.GetBlogWithId(this.BlogServerId);
				}
				return this.contributor;
			}
		}

		[Column("photo_count")]
		public int PhotoCount { get; set; }

		[Column("place_category_server_id")]
		public int PlaceCategoryServerId { get; set; }

		[Ignore]
		public PlaceCategory PlaceCategory
		{
			get
			{
				// Not cached, so each read queries the metadata database again.
				return PlaceCategory.GetPlaceCategoryWithId(this.PlaceCategoryServerId);
			}
			set
			{
				// The setter reads value.ServerModelId, so the value must not be null.
				this.PlaceCategoryServerId = value.ServerModelId;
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

		// When properties change this cached value should be canned.
		[Column("revision")]
		public int Revision { get; set; }

		/// <summary>
		/// Holds the UTF-8 JSON text that Properties parses.
		/// </summary>
		[Column("properties_blob")]
		public byte[] PropertiesBlob { get; set; }

		/// <summary>
		/// Parsed once and then cached. Later edits change only the cached JObject; nothing in this
		/// class rewrites PropertiesBlob from it.
		/// </summary>
		[Ignore]
		public JObject Properties
		{
			get
			{
				if (this.properties == null)
				{
					var jsonString = Encoding.UTF8.GetString(this.PropertiesBlob);
					this.properties = JObject.Parse(jsonString);
				}
				return this.properties;
			}
		}

		[Column("visitors_count")]
		public int VisitorsCount { get; set; }

		[Column("visitors_blob")]
		public byte[] VisitorsBlob { get; set; }

		[Ignore]
		public List<LocalCheckIn> LocalCheckIns
		{
			get
			{
				return LocalCheckIn.LocalCheckInsForPlace(this);
			}
		}

		[Ignore]
		public List<ICheckIn> CheckIns
		{
			get
			{
				// The list is built only on the first read. It starts with server check-ins for
				// ServerModelId, then adds local check-ins found by place Guid and by server place
				// id.
				if (this.checkIns == null)
				{
					this.checkIns = new List<ICheckIn>();
					this.checkIns.AddRange(PlacesDBConnection.DBConnection.GetCheckInsForPlace(ServerModelId));
					try
					{
						List<LocalCheckIn> localCheckIns;
						// The lookup by place guid runs only when Guid is not Guid.Empty.
						if (!Guid.Equals(Guid.Empty))
						{
							// Add this client's LocalCheckIns
							localCheckIns = LocalCheckIn.LocalCheckInsWithPlaceGuid(this.Guid);
							if (localCheckIns.Count() > 0)
							{
								// Remove any server CheckIns with the same guid as our local ones - since we'll be showing them anyway.
								foreach (var checkIn in localCheckIns) {
									// A server check-in whose Guid equals a local check-in's
									// ClientGuid is removed, so the local copy takes its place.
									this.checkIns.RemoveAll(c => c.Guid == checkIn.ClientGuid);
								}
								// Add our local ones
								this.checkIns.InsertRange(0, localCheckIns);
							}
						}
						// Also get any local check-ins that might be associated with a place that this client didn't actually create.
						// (Enforcing the stipulation that a user can only check-into a place they have already added, even if they aren't the creator..)
						localCheckIns = LocalCheckIn.LocalCheckInsWithServerPlaceId(ServerModelId);
						if (localCheckIns.Count() > 0)
						{
							// Remove any server CheckIns with the same guid as our local ones - since we'll be showing them anyway.
							foreach (var checkIn in localCheckIns) {
								this.checkIns.RemoveAll(c => c.Guid == checkIn.ClientGuid);
							}
							this.checkIns.InsertRange(0, localCheckIns);
						}
					}

					catch (Exception ex)
					{
						ErrorUtil.LogError(ex, "Error querying local check-ins");
					}
					// Sorting last means the InsertRange(0, …) order does not decide the final
					// order.
					this.checkIns.Sort(CheckInExtensions.CompareCheckIns);
				}
				return this.checkIns;
			}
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
				// Joins the distance string and the bearing with one space.
				return String.Format("{0} {1}", Location.DistanceFromCurrentLocationString(this), Location.BearingFromCurrentLocation(this));
			}
		}

		[Ignore]
		public string IdString
		{
			get
			{
				// Gives the runtime type name and the server id, for example "Place:42".
				return String.Format("{0}:{1}", this.GetType().Name, this.ServerModelId);
			}
		}

		[Ignore]
		public bool AppliedCorrections { get; set; }

		public Place()
		{
			AppliedCorrections = false;
		}

		/// <summary>
		/// Four identifiers write to columns; any other identifier is stored in Properties, which
		/// first makes Properties parse PropertiesBlob.
		/// </summary>
		public void SetPropertyValue(PropertyDef propDef, JValue value)
		{
			switch (propDef.Identifier)
			{
				case "country":
					string code = (string)value;
					// Only a three-character code is looked up. For example, "ABC" is looked up,
					// while "AB" or null clears Country and sets CountryServerId to 0.
					if (code != null && code.Length == 3)
					{
						this.Country = Country.GetCountryWithCode(code);
					}
					else
					{
						this.Country = null;
					}
					break;
				case "name":
					Name = (string)value;
					break;
				case "description":
					Description = (string)value;
					break;
				case "date_verified":
					DateVerified = StringUtil.ParseDatabaseDateTimeString((string)value);
					break;
				default:
					Properties[propDef.Identifier] = value;
					break;
			}
		}

		/// <summary>
		/// Calls ApplyCorrections first, then reads the same identifiers SetPropertyValue writes.
		/// The country case requires Country to resolve to an object.
		/// </summary>
		public JValue GetPropertyValue(PropertyDef propDef)
		{
			this.ApplyCorrections();
			JValue val = null;
			switch (propDef.Identifier)
			{
				case "country":
					val = new JValue(this.Country.Code);
					break;
				case "name":
					val = new JValue(this.Name);
					break;
				case "description":
					val = new JValue(this.Description);
					break;
				case "date_verified":
					val = new JValue(StringUtil.DateTimeToDatabaseString(this.DateVerified));
					break;
				default:
					// A missing key yields null. A value stored as a JSON object or array cannot
					// be cast to JValue and throws InvalidCastException.
					val = (JValue)this.Properties[propDef.Identifier];
					break;
			}
			return val;
		}

		protected Country country;

		protected Blog contributor;

		protected JObject properties;

		protected List<ICheckIn> localCheckIns;

		public const int MIN_PLACE_NAME_LENGTH = 3;

		/// <summary>
		/// Filled once by CheckIns and never cleared within this class.
		/// </summary>
		protected List<ICheckIn> checkIns;

		// Get API Stuff
		public static Place GetPlaceWithId(int serverId)
		{
			return PlacesDBConnection.DBConnection.GetPlaceWithServerId(serverId);
		}

		/// <summary>
		/// maxCount, filter and errorOnMaxCount are passed unchanged to the database query.
		/// </summary>
		public static List<Place> GetPlacesInBounds(double minLat, double minLng, double maxLat, double maxLng, int maxCount = 0, PlaceFilter filter = null, bool errorOnMaxCount = false)
		{
			return PlacesDBConnection.DBConnection.GetPlacesInBounds(minLat, minLng, maxLat, maxLng, maxCount, filter, errorOnMaxCount);
		}

		public static Place GetPlaceWithGuid(Guid guid)
		{
			return PlacesDBConnection.DBConnection.GetPlaceWithGuid(guid);
		}

		public static Place GetPlaceWithServerId(int id)
		{
			return PlacesDBConnection.DBConnection.GetPlaceWithServerId(id);
		}

		public static List<Place> GetPlacesWithGuids(List<Guid> placeGuids)
		{
			return PlacesDBConnection.DBConnection.GetPlacesWithGuids(placeGuids);
		}
	}
}
