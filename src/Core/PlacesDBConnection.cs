/*
 * Provides a single shared object that runs place queries across one PlaceModelDBConnection per
 * region listed in the metadata database. The antarctica region is skipped. Single-place lookups
 * return the first match, in region order. List queries concatenate the results of every region.
 */
using System;
using System.Collections.Generic;
using System.Linq;


// This is a meta db providing authoritative place db queries.

// Places are held in one place database per region.



namespace zalraRen.Core
{
	public class PlacesDBConnection
	{
		//
		// Singleton members
		//

		static protected object _placeDBConnectionLockPoint = new Object();

		protected static PlacesDBConnection _placesDBConnection = null;

		/// <summary>
		/// The lock makes sure that concurrent first calls create only one instance.
		/// </summary>
		public static PlacesDBConnection DBConnection
		{
			get
			{
				lock (_placeDBConnectionLockPoint)
				{
					if (_placesDBConnection == null)
					{
						_placesDBConnection = new PlacesDBConnection();
					}
					return _placesDBConnection;
				}
			}
		}

		//
		// Objects
		//


		protected List<PlaceModelDBConnection> _placeDBs;
		public List<PlaceModelDBConnection> PlaceDBs
		{
			get { return _placeDBs; }
		}

		public PlacesDBConnection()
		{

			// Region order from the metadata database sets the search order used by the lookups
			// below.
			var regions = MetadataDBConnection.DBConnection.GetAll<Region>();
			_placeDBs = new List<PlaceModelDBConnection>(16);
			foreach (var region in regions)
			{
				if (region.Identifier == "antarctica")
				{
					continue;
				}

				// Each region's database is named region_ followed by its identifier.
				var placeDB = new PlaceModelDBConnection(string.Format("region_{0}", region.Identifier));
				_placeDBs.Add(placeDB);
			}
		}

		public Place GetPlaceWithServerId(int serverId)
		{
			Place place = null;
			foreach (var placeDB in _placeDBs)
			{
				// The first region that returns a place wins, and later regions are not queried.
				place = placeDB.GetPlaceWithId(serverId);
				if (place != null)
				{
					break;
				}
			}

			return place;
		}

		public Place GetPlaceWithGuid(Guid guid)
		{
			Place place = null;

			if (place == null)
			{
				foreach (var placeDB in _placeDBs)
				{
					place = placeDB.GetPlaceWithGuid(guid);
					if (place != null)
					{
						break;
					}
				}
			}

			return place;
		}

		public List<Place> GetPlacesWithGuids(List<Guid> placeGuids)
		{
			var places = new List<Place>(placeGuids.Count);
			foreach (var placeDB in _placeDBs)
			{
				var dbPlaces = placeDB.GetPlacesWithGuids(placeGuids);
				// A guid found in more than one region appears once for each region.
				places.AddRange(dbPlaces);
			}
			return places;
		}

		/// <summary>
		/// Gets all places in a cordinate bounds
		/// </summary>
		public List<Place> GetPlacesInBounds(double minLat, double minLng, double maxLat, double maxLng,
			int maxCount = 0, PlaceFilter filter = null, bool errorOnMaxCount = false)
		{
			var places = new List<Place>(128);
			foreach (var placeDB in _placeDBs)
			{
				// maxCount is applied per region, so the total can exceed it. For example,
				// maxCount 50 across 3 regions can return 150 places.
				var dbPlaces = placeDB.GetPlacesInBounds(minLat, minLng, maxLat, maxLng, maxCount, filter);
				places.AddRange(dbPlaces);
			}


			return places;
		}
		public List<CheckIn> GetCheckInsForPlace(int serverPlaceId)
		{
			var checkins = new List<CheckIn>(16);
			foreach (var placeDB in _placeDBs)
			{
				// Check-ins from all regions are combined, with no de-duplication.
				var dbCheckins = placeDB.GetCheckInsForPlace(serverPlaceId);
				checkins.AddRange(dbCheckins);
			}
			return checkins;
		}
	}
}
