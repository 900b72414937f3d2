/*
 * Holds a user's report about a place, such as closed, duplicate, wrong location or other, as a
 * row in the local_issues SQLite table that is later synchronized to a server as JSON. Static
 * factories bind the issue to a place, fill the fields for one issue type and save it as
 * unsynchronized. SetSynchronizePayload builds the JSON body. It adds a location object only for
 * wrong-location issues with REASON_LOCATION_WRONG, and a duplicate_place object only for
 * duplicates.
 */
using System;
using Newtonsoft.Json.Linq;
using SQLite;
using Xamarin.Forms;

namespace zalraRen.Core
{
	[Table("local_issues")]
	public class LocalIssue : LocalModel
	{
		/// <summary>
		/// These type strings are stored in IssueType and sent to the server unchanged.
		/// </summary>
		public const string TYPE_CLOSED = "place_closed";
		public const string TYPE_DUPLICATE = "place_duplicate";
		public const string TYPE_WRONG_LOCATION = "place_wrong_location";
		public const string TYPE_AMENITIES = "place_amenities";
		public const string TYPE_OTHER = "place_other";

		/// <summary>
		/// These reason strings go into Reason. Only some types use one: closed and wrong-location
		/// issues set it, while others leave it null.
		/// </summary>
		public const string REASON_CLOSED_PERMANENTLY = "reason_closed_permanently";
		public const string REASON_COULD_NOT_FIND = "reason_could_not_find";
		public const string REASON_OTHER = "reason_other";
		public const string REASON_LOCATION_WRONG = "reason_location_wrong";
		public const string REASON_LOCATION_UNKNOWN = "reason_location_unknown";


		//
		// Properties
		//

		[Ignore]
		public Guid Guid { get { return ClientGuid; } }

		/// <summary>
		/// DateTime.MinValue here means that no visit date was given, and the payload then leaves
		/// out "when".
		/// </summary>
		[Indexed, Column("when")]
		public DateTime When { get; set; }

		[Column("comment")]
		public string Comment { get; set; }

		[Column("issue_type")]
		public string IssueType { get; set; }

		[Column("reason")]
		public string Reason { get; set; }

		// place which server / client considers the subject
		[Column("server_place_id")]
		public int ServerPlaceId { get; set; }

		[Column("local_place_guid")]
		public Guid LocalPlaceGuid { get; set; }

		//
		// remaining properties are conditional based on IssueType and Reason
		//

		// only for type==duplicate
		[Column("server_duplicate_place_id")]
		public int ServerDuplicatePlaceId { get; set; }

		[Column("server_duplicate_place_guid")]
		public Guid LocalDuplicatePlaceGuid { get; set; }


		// only for type==wrong_location
		[Column("latitude")]
		public Double Latitude { get; set; }

		[Column("longitude")]
		public Double Longitude { get; set; }

		[Column("altitude")]
		public Double Altitude { get; set; }


		/// <summary>
		/// SQLite materializes rows through this parameterless constructor. It sets When to the "no
		/// date" value.
		/// </summary>
		public LocalIssue()
		{
			When = DateTime.MinValue;
		}



		public static LocalIssue CreateNewPlaceClosedIssue(IPlace place, string reason, DateTime dateVisited, string comment)
		{
			var issue = new LocalIssue(place);
			issue.IssueType = TYPE_CLOSED;
			issue.Reason = reason;
			issue.When = dateVisited;
			issue.Comment = comment;
			// SaveAsUnsynchronized persists the issue before it is returned, so the caller gets a
			// row that is already queued for sync.
			issue.SaveAsUnsynchronized();

			return issue;
		}


		public static LocalIssue CreateNewPlaceDuplicateIssue(IPlace place, IPlace placeDuplicate)
		{
			var issue = new LocalIssue(place);

			issue.IssueType = TYPE_DUPLICATE;
			// Both the server id and the guid of the other place are kept, so the duplicate can be
			// identified whether or not it has reached the server.
			issue.ServerDuplicatePlaceId = placeDuplicate.ServerModelId;
			issue.LocalDuplicatePlaceGuid = placeDuplicate.Guid;
			issue.SaveAsUnsynchronized();

			return issue;
		}


		public static LocalIssue CreateNewWrongLocationIssue(IPlace place, string reason, string comment, DateTime dateVisited, ILocation location)
		{
			var issue = new LocalIssue(place);
			issue.IssueType = TYPE_WRONG_LOCATION;
			issue.Reason = reason;
			issue.Comment = comment;
			issue.When = dateVisited;

			// A location is required unless the reason is REASON_LOCATION_UNKNOWN. For example,
			// REASON_LOCATION_WRONG with a null location throws here, before anything is saved.
			if (issue.Reason != REASON_LOCATION_UNKNOWN)
			{
				if (location == null)
				{
					throw new Exception(string.Format("Invalid reason w/ null location: {0}", reason));
				}
			}

			// A location passed with REASON_LOCATION_UNKNOWN is still stored. The payload sends it
			// only for REASON_LOCATION_WRONG.
			if (location != null)
			{
				issue.Latitude = location.Latitude;
				issue.Longitude = location.Longitude;
				issue.Altitude = location.Altitude;
			}
			issue.SaveAsUnsynchronized();

			return issue;
		}


		public static LocalIssue CreateNewPlaceOtherIssue(IPlace place, string comment)
		{
			var issue = new LocalIssue(place);

			issue.IssueType = TYPE_OTHER;
			issue.Comment = comment;
			issue.SaveAsUnsynchronized();

			return issue;
		}


		/// <summary>
		/// Ties the issue to its place by both server id and guid. When keeps default(DateTime),
		/// which equals DateTime.MinValue, so it still counts as unset.
		/// </summary>
		public LocalIssue(IPlace place)
		{
			this.ServerPlaceId = place.ServerModelId;
			this.LocalPlaceGuid = place.Guid;
		}

		override protected void SetSynchronizePayload(JObject payload)
		{
			base.SetSynchronizePayload(payload);
			payload["server_place_id"] = this.ServerPlaceId;
			// An empty guid is left out rather than sent as all zeros.
			if (this.LocalPlaceGuid != Guid.Empty)
			{
				payload["local_place_guid"] = this.LocalPlaceGuid.ToString();
			}
			payload["issue_type"] = this.IssueType;
			payload["reason"] = this.Reason;

			if (When != DateTime.MinValue)
			{
				payload["when"] = StringUtil.DateTimeToDatabaseString(this.When);
			}
			payload["comment"] = this.Comment;

			if (IssueType == TYPE_WRONG_LOCATION)
			{
				if (Reason == REASON_LOCATION_WRONG)
				{
					var location = new JObject();
					location["latitude"] = this.Latitude;
					location["longitude"] = this.Longitude;
					location["altitude"] = this.Altitude;
					payload["location"] = location;
				}
			}
			else if (IssueType == TYPE_DUPLICATE)
			{
				var duplicatePlace = new JObject();
				duplicatePlace["server_place_id"] = this.ServerDuplicatePlaceId;
				if (this.LocalDuplicatePlaceGuid != Guid.Empty)
				{
					// Unlike local_place_guid above, this guid is assigned as a Guid value rather
					// than through ToString.
					duplicatePlace["local_place_guid"] = this.LocalDuplicatePlaceGuid;
				}

				payload["duplicate_place"] = duplicatePlace;
			}
		}
	}
}
