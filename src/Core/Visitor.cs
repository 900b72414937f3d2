/*
 * Builds a visitor entry from JSON: blog name and url from the nested blog object, plus comment
 * and the "when" date string. If the blog object is missing, the constructor throws
 * NullReferenceException.
 */
using System;
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
	public class Visitor
	{
		public Visitor(JObject json)
		{
			var blog = json["blog"] as JObject;
			BlogName = (string)blog["name"];
			BlogUrl = (string)blog["url"];
			this.Comment = (string)json["comment"];
			this.Visited = StringUtil.ParseDatabaseDateTimeString((string)json["when"]);
		}

		public string BlogName { get; set; }

		public string BlogUrl { get; set; }

		public string Comment { get; set; }

		public DateTime Visited { get; set; }
	}
}
