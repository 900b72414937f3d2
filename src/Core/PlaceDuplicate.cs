/*
 * Maps a row in place_duplicates that links a guid to the server id of the place it duplicates.
 * DuplicateOf queries that place on each read.
 */
using System;
using SQLite;

namespace zalraRen.Core
{
	[Table("place_duplicates")]
	public class PlaceDuplicate : ServerModel
	{
		[Indexed, Column("guid")]
		public Guid Guid { get; set; }

		[Column("duplicate_of_id")]
		public int DuplicateOfId { get; set; }

		[Ignore]
		public Place DuplicateOf
		{
			get
			{
				return PlacesDBConnection.DBConnection.GetPlaceWithServerId(this.DuplicateOfId);
			}
		}
	}
}
