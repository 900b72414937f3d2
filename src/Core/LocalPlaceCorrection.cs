/*
 * Records edits to one place, identified by server id or local guid, as a list of Change entries
 * kept in SQLite as a JSON-array blob. ComparePlaces builds the list by diffing two places, and
 * ApplyToPlace replays the new values onto another place. Save turns the in-memory list back into
 * the blob, and SetSynchronizePayload sends the same list with the identifying fields for server
 * sync.
 */
using System;
using SQLite;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
	[Table("local_place_corrections")]
	public class LocalPlaceCorrection : LocalModel
	{
		[Indexed, Column("server_place_id")]
		public int ServerPlaceId { get; set; }

		[Indexed, Column("local_place_guid")]
		public Guid LocalPlaceGuid { get; set; }
		
		[Column("place_revision")]
		public int PlaceRevision { get; set; }

		[Column("when")]
		public DateTime When { get; set; }
		
		[Indexed, Column("check_in_guid")]
		public Guid CheckInGuid { get; set; }

		[Column("corrections_blob")]
		public byte [] CorrectionsBlob { get; set; }

		#region Static methods
		public static IEnumerable<LocalPlaceCorrection> GetCorrectionsForPlace(Guid localPlaceGuid)
		{
			return LocalModelDBConnection.DBConnection.Where<LocalPlaceCorrection>(c => c.LocalPlaceGuid == localPlaceGuid);
		}

		public static IEnumerable<LocalPlaceCorrection> GetCorrectionsForPlace(int serverPlaceId)
		{
			return LocalModelDBConnection.DBConnection.Where<LocalPlaceCorrection>(c => c.ServerPlaceId == serverPlaceId);
		}
		#endregion

		protected List<Change> corrections = null;
		[Ignore]
		public List<Change> Corrections
		{
			get
			{
				// Parsed once from the blob and cached; on a row loaded from the database, the
				// blob must hold a JSON array of change objects.
				if (corrections == null)
				{
					string correctionsString = System.Text.Encoding.UTF8.GetString(CorrectionsBlob);
					JArray changeArr = JArray.Parse(correctionsString);
					corrections = new List<Change>();
					foreach (JToken tok in changeArr)
					{
						JObject changeJO = tok as JObject;
						Change change = new Change();
						change.FromJson(changeJO);
						corrections.Add(change);
					}
				}
				return corrections;
			}
		}

		public LocalPlaceCorrection()
		{
		}

		public LocalPlaceCorrection(List<Change> changes)
		{
			CheckInGuid = Guid.Empty;
			// Keeps the caller's list itself, so later edits to that list are what Save persists.
			// ServerPlaceId or LocalPlaceGuid are left for the caller to set.
			corrections = changes;
			When = DateTime.Now;
		}

		protected void PersistCorrectionsToBlob()
		{
			JArray changeArr = new JArray();
			foreach (Change change in Corrections)
			{
				changeArr.Add(change.ToJson());
			}
			CorrectionsBlob = StringUtil.ConvertToUTF8(changeArr.ToString());
		}

		public override void Save ()
		{
			// The list must be written to the blob before the base save stores the row.
			PersistCorrectionsToBlob();
			base.Save();
		}

		/// <summary>
		/// Apply our cached corrections on top of another place (usually a server place)
		/// </summary>
		/// <param name="place">Place.</param>
		public void ApplyToPlace(IPlace place)
		{
			// Changes are replayed in stored order, which ComparePlaces writes as category, then
			// location, then properties. Because a new category can rebuild a place's properties,
			// the property values land after it. For example, a "location.latitude" change with
			// new value 1.5 sets place.Latitude to 1.5, and each handled case uses continue to
			// skip the property lookup below.
			foreach (Change correction in Corrections)
			{
				switch (correction.Identifier)
				{
				case "category":
					PlaceCategory category = PlaceCategory.GetCategoryWithIdentifier((string) correction.NewValue);
					if (category == null) // Skip specialized stuff we don't recognize
					{
						continue;
					}
					place.PlaceCategory = category;
					continue;
				case "location.latitude": 
					place.Latitude = (double)correction.NewValue;
					continue;
				case "location.longitude":
					place.Longitude = (double)correction.NewValue;
					continue;
				case "location.altitude": 
					place.Altitude = (double)correction.NewValue;
					continue;
				}

				// Everything else must be a property correction. Find the property and set it
				PropertyDef def = PropertyDef.GetPropertyDefWithIdentifier(correction.Identifier);
				// The definition is looked up by identifier alone, not within the place's
				// category; unknown identifiers are only logged.
				if (def != null)
				{
					place.SetPropertyValue(def, correction.NewValue);
				}
				else
				{
					Console.WriteLine("Couldn't re-apply correction: {0}", correction.Identifier);
				}
			}
		}

		public static List<Change> ComparePlaces(IPlace placeOld, IPlace placeNew)
		{
			List<Change> changes = new List<Change>();

			if (placeOld.PlaceCategory.Identifier != placeNew.PlaceCategory.Identifier)
			{
				Change change = new Change
				{
					Identifier = "category",
					OldValue = new JValue(placeOld.PlaceCategory.Identifier),
					NewValue = new JValue(placeNew.PlaceCategory.Identifier)
				};
				changes.Add(change);
			}

			// Any coordinate differing by 0.00001 or more emits all three location changes,
			// including unchanged ones. For example, latitude 10.0 to 10.00002 records latitude,
			// longitude and altitude.
			if (!Location.LocationsEqual(placeOld, placeNew))
			{
				Change change = new Change
				{
					Identifier = "location.latitude",
					OldValue = new JValue(placeOld.Latitude),
					NewValue = new JValue(placeNew.Latitude)
				};
				changes.Add(change);

				change = new Change
				{
					Identifier = "location.longitude",
					OldValue = new JValue(placeOld.Longitude),
					NewValue = new JValue(placeNew.Longitude)
				};
				changes.Add(change);
				
				change = new Change
				{
					Identifier = "location.altitude",
					OldValue = new JValue(placeOld.Altitude),
					NewValue = new JValue(placeNew.Altitude)
				};
				changes.Add(change);
			}

			// Properties
			foreach (PropertyDef propDef in placeOld.PlaceCategory.PropertyDefs)
			{
				// Only the old place's category definitions are compared, so properties that exist
				// only in the new category are never recorded.
				JValue oldValue = placeOld.GetPropertyValue(propDef);
				JValue newValue = placeNew.GetPropertyValue(propDef);
				// Values are compared by their string form, so 1 and "1" count as equal; a property
				// the edited place's new category lacks reads as null and counts as changed.
				if (!Equals(oldValue?.ToString(), newValue?.ToString()))
				{
					Change change = new Change
					{
						Identifier = propDef.Identifier,
						OldValue = oldValue,
						NewValue = newValue
					};
					changes.Add(change);
				}
			}

			return changes;
		}

		/// <summary>
		/// Override this function to turn our current state into a JSON object
		/// that can be uploaded to the server to synchronize with.
		/// </summary>
		/// <param name="payload">Payload.</param>
		protected override void SetSynchronizePayload(JObject payload)
		{
			base.SetSynchronizePayload(payload);

			payload["server_place_id"] = ServerPlaceId;
			// local_place_guid is sent only when LocalPlaceGuid differs from Guid.Empty, while
			// check_in_guid is always sent. When goes out as timestamp in the database string
			// format.
			if (LocalPlaceGuid != Guid.Empty)
			{
				payload["local_place_guid"] = LocalPlaceGuid.ToString();
			}
			payload["place_revision"] = PlaceRevision;
			payload["timestamp"] = StringUtil.DateTimeToDatabaseString(When);
			payload["check_in_guid"] = CheckInGuid.ToString();

			JArray changeArr = new JArray();
			payload["corrections"] = changeArr;
			foreach (Change change in Corrections)
			{
				changeArr.Add(change.ToJson());
			}
		}
	}
}
