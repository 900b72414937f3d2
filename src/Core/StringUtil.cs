/*
 * Collects static helpers for Base64 and UTF-8 conversion, database date strings, type lookup by
 * name, input checks and a formatted string with a bold label.
 */
using System;
using zalraRen.Interfaces;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using System.Text;
using System.Net.Mail;
using System.Reflection;

namespace zalraRen.Core
{
	public class StringUtil
	{
		public StringUtil ()
		{
		}

		public static string Base64Encode (string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes (plainText);
			return System.Convert.ToBase64String (plainTextBytes);
		}

		public static string Base64Decode (string base64EncodedData)
		{
			var base64EncodedBytes = System.Convert.FromBase64String (base64EncodedData);
			return System.Text.Encoding.UTF8.GetString (base64EncodedBytes);
		}

		public static byte[] ConvertToUTF8 (string s)
		{
			var result = new byte[Encoding.UTF8.GetByteCount (s)];
			Encoding.UTF8.GetBytes (s, 0, s.Length, result, 0);
			return result;
		}

		public static string DateTimeToDatabaseString (System.DateTime t)
		{
			// Writes 24-hour time without a time zone, so 2:05 pm becomes 14:05:00;
			// ParseDatabaseDateTimeString reads this format back.
			return t.ToString ("yyyy-MM-dd HH:mm:ss");
		}

		public static System.DateTime ParseDatabaseDateTimeString (string t)
		{
			// DateTime.Parse uses the current culture and throws on text it cannot read.
			return System.DateTime.Parse (t);
		}

		public static string DateTimeToHumanString (System.DateTime t)
		{
			return t.ToShortDateString ();
		}

		public static Type ClassNameToType (string name)
		{
			Type output = null;

			var types = Assembly.GetExecutingAssembly ().GetExportedTypes ();
			// Matching ignores case and only looks at public types of the executing assembly; the
			// first hit wins, and null means no match.
			name = name.ToLower ();
			foreach (var t in types) {
				if (t.Name.ToLower () == name) {
					output = t;
					break;
				}
			}
			return output;

		}

		public static bool IsValidEmail (string email)
		{
			if (email == null || email.Length == 0) {
				return false;
			} else {
				try {
					var addr = new MailAddress (email);
					// MailAddress throws on bad input, which the catch turns into false; a
					// constructed object is not null, so any successful parse returns true.
					return addr != null;
				} catch {
					return false;
				}
			}
		}

		public static bool IsValidPassword (string password)
		{
			if (password == null || password.Length == 0) {
				return false;
			}
			return true;
		}

		public static string TrimTrailingAndLeadingWhitespace (string str)
		{
			// Only space, tab and newline are trimmed; a carriage return or other whitespace
			// stays.
			var whitespaceCharacters = new char[] { ' ', '\t', '\n' };
			str = str.TrimStart (whitespaceCharacters);
			str = str.TrimEnd (whitespaceCharacters);
			return str;
		}

		public static bool IsValidString (string str, int minimumLength)
		{

			if (str != null) {
				// Length is checked after trimming, so with minimumLength 3 the input "  ab "
				// fails because it trims to ab.
				str = TrimTrailingAndLeadingWhitespace (str);
			}

			if (str == null || str.Length < minimumLength) {
				return false;
			}

			return true;
		}

		public static FormattedString GetLabelValueString (string label, string value)
		{
			var formattedString = new FormattedString ();
			Span span;
			// The bold label span is added first, then the value span with default styling.
			span = new Span {
				FontAttributes = FontAttributes.Bold,
				Text = label
			};
			formattedString.Spans.Add (span);

			span = new Span {
				Text = value
			};
			formattedString.Spans.Add (span);
			return formattedString;
		}
	}
}
