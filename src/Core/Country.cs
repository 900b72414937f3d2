using SQLite;

namespace zalraRen.Core
{
	/// <summary>
	/// A country of the bundled metadata database; places refer to it by server id and by its
	/// 3-letter code.
	/// </summary>
	[Table ("countries")]
	public class Country : ServerModel
	{
		[Column ("code")]
		public string Code { get; set; }

		[Column ("name")]
		public string Name { get; set; }

		[Column ("region_server_id")]
		public int RegionServerId { get; set; }

		[Ignore]
		public string LocalizedName {
			get {
				return GetLocalizedString (string.Format ("country.{0}.name", Code), Name);
			}
		}

		public static Country GetCountryWithId (int serverId)
		{
			return MetadataDBConnection.DBConnection.GetModelWithServerId<Country> (serverId);
		}

		public static Country GetCountryWithCode (string code)
		{
			return MetadataDBConnection.DBConnection.GetCountryWithCode (code);
		}
	}
}
