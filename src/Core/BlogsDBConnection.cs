/*
 * Lazily creates, under a static lock, one BlogsDBConnection over the "blogs" asset and returns
 * that instance on every later access.
 */
namespace zalraRen.Core
{
	public class BlogsDBConnection : ServerModelDBConnection
	{
		public static BlogsDBConnection DBConnection {
			get {
				lock (_lockPoint) {
					if (_db == null) {
						_db = new BlogsDBConnection();
					}

					return _db;
				}
			}
		}

		public BlogsDBConnection() : base("blogs")
		{
		}

		private static object _lockPoint = new object();
		protected static BlogsDBConnection _db = null;
	}
}
