/*
 * Shares one lazily created connection to the "duplicates" database and finds PlaceDuplicate rows
 * by GUID or by server id under LockPoint.
 */
using System;

namespace zalraRen.Core
{
	public class DuplicatesDBConnection : ServerModelDBConnection
	{
		public static DuplicatesDBConnection DBConnection {
			get {
				lock (_lockPoint) {
					if (_db == null) {
						_db = new DuplicatesDBConnection();
					}

					return _db;
				}
			}
		}

		public DuplicatesDBConnection() : base("duplicates")
		{
		}

		/// <summary>
		/// Exceptions from Get, such as when no row matches, are not caught here and reach the
		/// caller.
		/// </summary>
		public PlaceDuplicate GetDuplicateWithGuid(Guid guid) {
			lock (LockPoint) {
				return Connection.Get<PlaceDuplicate> (d => d.Guid.Equals (guid));
			}
		}

		public PlaceDuplicate GetDuplicateWithId(int serverId) {
			lock (LockPoint) {
				return Connection.Get<PlaceDuplicate> (d => d.ServerModelId == serverId);
			}
		}

		private static object _lockPoint = new object();
		protected static DuplicatesDBConnection _db = null;
	}
}
