/*
 * Base for server-data connections. It passes the asset name to the base class and fetches a model
 * by server id, returning null if Get throws.
 */
using System;
using SQLite;

namespace zalraRen.Core
{
	public class ServerModelDBConnection : DBConnection
	{
		public ServerModelDBConnection(string defaultAssetName) : base(defaultAssetName)
		{
		}

		public T GetModelWithServerId<T>(int id) where T : ServerModel, new() {
			lock (LockPoint) {
				T obj = null;

				try {
					obj = Connection.Get<T>(o => o.ServerModelId == id);
				} catch (Exception) {
				}

				return obj;
			}
		}
	}
}
