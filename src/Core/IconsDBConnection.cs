/*
 * Lazily creates, under a static lock, one IconsDBConnection over the "icons" asset and returns
 * that instance on every later access.
 */
namespace zalraRen.Core
{
	public class IconsDBConnection : ServerModelDBConnection
	{
		public static IconsDBConnection DBConnection {
			get {
				lock (_lockPoint) {
					if (_db == null) {
						_db = new IconsDBConnection();
					}

					return _db;
				}
			}
		}

		public IconsDBConnection() : base("icons")
		{
		}

		private static object _lockPoint = new object();
		protected static IconsDBConnection _db = null;
	}
}
