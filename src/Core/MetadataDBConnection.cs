/*
 * Lazily shares one connection to the "metadata" database and reads reference data from it. It
 * fetches countries by code or region, place categories by identifier, and the property
 * definitions linked to a category through a join table.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SQLite;

namespace zalraRen.Core
{
	public class MetadataDBConnection : ServerModelDBConnection
	{
		public static MetadataDBConnection DBConnection {
			get {
				lock (_lockPoint) {
					if (_db == null) {
						_db = new MetadataDBConnection();
					}

					return _db;
				}
			}
		}

		public MetadataDBConnection() : base("metadata")
		{
		}

		public Country GetCountryWithCode(string code) {
			// First throws when no country has this code.
			return Connection.Table<Country> ().Where (c => c.Code == code).First ();
		}

		public List<Country> GetCountriesInRegion(int regionServerId) {
			// Sorted alphabetically by Name.
			var countries = Connection.Table<Country> ().Where (c => c.RegionServerId == regionServerId).OrderBy (n => n.Name);
			return countries.ToList();
		}

		public PlaceCategory GetPlaceCategoryWithIdentifier(string identifier) {
			PlaceCategory category = null;

			try {
				// Find yields null when nothing matches; any exception is logged as an error and
				// null is returned.
				category = Connection.Find<PlaceCategory>(o => o.Identifier == identifier);
			} catch (Exception e) {
				ErrorUtil.LogError (e, "Couldn't find PlaceCategory with identifier {0}", identifier);
			}

			return category;
		}

		public List<PropertyDef> GetPropertyDefsForPlaceCategory(int placeCategoryId) {
			List<PropertyDef> ret = null;

			// Selects the PropertyDefs linked to the category via place_categories_property_defs.
			ret = Connection.Query<PropertyDef> ("SELECT property_defs.* FROM property_defs INNER JOIN place_categories_property_defs ON property_defs.id = place_categories_property_defs.property_def_id WHERE place_categories_property_defs.place_category_id = ?", placeCategoryId);

			// Ensures callers get an empty list rather than null.
			if (ret == null) {
				ret = new List<PropertyDef> ();
			}

			return ret;
		}

		private static object _lockPoint = new object();
		protected static MetadataDBConnection _db = null;
	}
}
