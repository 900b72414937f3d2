/*
 * Holds one recorded edit to a place: the changed field's identifier with its old and new scalar
 * JSON values, read from and written to a JSON object with snake_case keys.
 */
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
	public class Change
	{
		public string Identifier;
		public JValue OldValue;
		public JValue NewValue;

		public void FromJson(JObject json)
		{
			Identifier = (string)json["identifier"];
			OldValue = json["old_value"] as JValue;
			NewValue = json["new_value"] as JValue;
		}

		public JObject ToJson()
		{
			return new JObject
			{
				["identifier"] = Identifier,
				["old_value"] = OldValue,
				["new_value"] = NewValue
			};
		}
	}
}
