using SQLite;

namespace zalraRen.Core
{
	// <summary>
	// Server side models for: Propertyy Defs, Countries, Property Options,...
	// </summary>
	public class ServerModel : Model {
		/// <summary>
		/// Id assigned by the server; indexed because lookups and joins use it.
		/// </summary>
		[Column ("model_id"), Indexed]
		public int ServerModelId { get; set; }
	}
}
