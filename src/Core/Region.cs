/*
 * Maps rows of the regions table to regions, with a localized name and a cached list of the
 * region's countries that is loaded on first use.
 */
using SQLite;
using System.Collections.Generic;

namespace zalraRen.Core
{
	[Table ("regions")]
	public class Region : ServerModel
	{
		[Column ("identifier")]
		public string Identifier { get; set; }

		[Column ("name")]
		public string Name { get; set; }

		[Ignore]
		public string LocalizedName {
			get {
				return GetLocalizedString (string.Format("region.{0}.name", Identifier), Name);
			}
		}

		public static Region GetRegionWithId (int serverId)
		{
			return MetadataDBConnection.DBConnection.GetModelWithServerId<Region> (serverId);
		}

		protected List<Country> countries;
		[Ignore]
		public List<Country> Countries {
			get { 
				if (countries == null) {
					// Queries by ServerModelId, the same key that GetRegionWithId matches, and
					// caches the result for later reads.
					countries = MetadataDBConnection.DBConnection.GetCountriesInRegion (ServerModelId);
				}
				return countries;
			}
		}
	}
};
