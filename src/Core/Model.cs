/*
 * Base for stored records: it supplies an auto-incremented SQLite primary key in column id, and a
 * localized-string lookup that logs the missing key and returns the given default.
 */
using System;
using SQLite;

namespace zalraRen.Core
{
	public class Model
	{
		[PrimaryKey, AutoIncrement, Column("id")]
		public int ClientId { get; set; }

		public void SetClientId(int id)
		{
			this.ClientId = id;
		}

		public Model()
		{
		}

		protected string GetLocalizedString(string key, string defaultValue)
		{
			string str = null;
			if (Localizer.StringExists(key))
			{
				str = Localizer.GetString(key);
			}
			else
			{
				Console.WriteLine("Couldn't find localized string with key: '{0}'", key);
				str = defaultValue;
			}
			return str;
		}
	}
}
