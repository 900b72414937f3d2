/*
 * Queries one region's place database, holding the base LockPoint for each query. Id and guid
 * lookups that find no place fall back to the duplicates database and return the place the
 * duplicate points to through DuplicateOf, or null if that fails too. The check-in query returns
 * an empty list on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace zalraRen.Core
{
	public class PlaceModelDBConnection : ServerModelDBConnection
	{
		public PlaceModelDBConnection(string defaultAssetName)
			: base(defaultAssetName)
		{
		}


		// Queries
		public List<Place> GetPlacesInBounds(double minLat, double minLng, double maxLat, double maxLng, int maxCount = 0, PlaceFilter filter = null)
		{
			lock (LockPoint)
			{
				// Bounds are inclusive on all four sides, and deleted places are excluded.
				var results = Connection.Table<Place>().Where(v => (v.Latitude >= minLat && v.Latitude <= maxLat && v.Longitude >= minLng && v.Longitude <= maxLng && v.Deleted == false));
				if (filter != null)
				{
					results = results.Where(p => filter.PermittedCategoryIds.Contains(p.PlaceCategoryServerId));
				}
				// A maxCount of zero or less means no limit. The limit applies to this database
				// only.
				if (maxCount > 0)
				{
					results = results.Take(maxCount);
				}
				return results.ToList();
			}
		}

		public Place GetPlaceWithId(int serverId)
		{
			lock (LockPoint)
			{
				Place m = null;
				try
				{
					// Get throws when no row matches, which sends the lookup to the duplicates
					// fallback.
					m = Connection.Get<Place>(p => p.ServerModelId == serverId);
				}
				catch (Exception)
				{
					try
					{
						// Any failure here, such as no duplicate record, is swallowed and leaves
						// the result null.
						m = DuplicatesDBConnection.DBConnection.GetDuplicateWithId(serverId).DuplicateOf;
					}
					catch
					{
					}
				}

				return m;
			}
		}

		public Place GetPlaceWithGuid(Guid guid)
		{
			lock (LockPoint)
			{
				Place m = null;
				try
				{
					m = Connection.Get<Place>(p => p.Guid.Equals(guid));
				}
				catch (Exception)
				{
					try
					{
						m = DuplicatesDBConnection.DBConnection.GetDuplicateWithGuid(guid).DuplicateOf;
					}
					catch
					{
					}
				}

				return m;
			}
		}

		public List<Place> GetPlacesWithGuids(List<Guid> placeGuids)
		{
			lock (LockPoint)
			{
				var results = Connection.Table<Place>()
					.Where(p => placeGuids.Contains(p.Guid)).ToList();
				return results;
			}
		}

		public List<CheckIn> GetCheckInsForPlace(int serverPlaceId)
		{
			lock (LockPoint)
			{
				List<CheckIn> checkins = null;
				try
				{
					// The inner join keeps only check-ins whose place_id matches a place row in
					// this region's database.
					checkins = Connection.Query<CheckIn>(
						"SELECT check_ins.* FROM check_ins INNER JOIN places ON check_ins.place_id = places.id WHERE check_ins.place_server_id = ?",
						serverPlaceId);
				}
				catch (Exception e)
				{
					ErrorUtil.LogWarn(e, "Error querying server check-ins");
				}
				// A failed query yields an empty list rather than null.
				if (checkins == null)
				{
					checkins = new List<CheckIn>();
				}
				return checkins;
			}
		}
	}
}
