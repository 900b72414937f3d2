using SQLite;

namespace zalraRen.Core
{
	/// <summary>
	/// A contributor's blog, from the bundled blogs database.
	/// </summary>
	[Table ("blogs")]
	public class Blog : ServerModel, IBlog
	{
		[Column ("name")]
		public string Name { get; set; }

		[Column ("url")]
		public string Url { get; set; }

		[Column ("description")]
		public string Description { get; set; }

		public static Blog GetBlogWithId (int serverId)
		{
			return BlogsDBConnection.DBConnection.GetModelWithServerId<Blog> (serverId);
		}
	}
}
