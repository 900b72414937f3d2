using System;
using SQLite;

namespace zalraRen.Core
{
	/// <summary>
	/// A check-in from the server, a row of a region database's check_ins table.
	/// </summary>
	[Table ("check_ins")]
	public class CheckIn : ServerModel, ICheckIn
	{
		[Indexed, Column ("guid")]
		public Guid Guid { get; set; }

		[Column ("place_id")]
		public int PlaceId { get; set; }

		[Column ("place_server_id")]
		public int PlaceServerId { get; set; }

		[Column ("blog_server_id")]
		public int BlogServerId { get; set; }

		[Column ("comment")]
		public string Comment { get; set; }

		[Column ("visited")]
		public DateTime Visited { get; set; }

		[Ignore]
		public IBlog Blog {
			get { return zalraRen.Core.Blog.GetBlogWithId (BlogServerId); }
		}
	}
}
