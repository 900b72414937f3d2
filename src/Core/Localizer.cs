/*
 * Looks up user-facing strings by key in a JSON file of per-language objects, which
 * FileUtil.CopyAssetNoBackup places in the library folder when it is absent. One shared instance,
 * created lazily under a lock, loads the file once and keeps the English data plus the current
 * culture's language. Every lookup falls back from that language to English.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
	public class Localizer
	{
		public static object LockPoint {
			get { return _lockPoint; }
		}

		public static string GetString(string key)
		{
			return Localizer.theLocalizer.String(key);
		}

		public static string GetString(string key, params string[] replacements)
		{
			return Localizer.theLocalizer.String(key, replacements);
		}

		public static bool StringExists(string key)
		{
			return Localizer.theLocalizer.Exists(key);
		}

		public static Localizer theLocalizer {
			get {
				// Creation happens under the lock so that concurrent first calls share one
				// instance.
				lock (LockPoint) {
					if (_theLocalizer == null) {
						_theLocalizer = new Localizer ();
					}
				}
				return _theLocalizer;
			}
		}
			
		public static string LocalizationFilePath {
			get {
				string filename = "localization.json";
				string filepath = Path.Combine (FileUtil.GetLibraryPath (), filename);
				lock (LockPoint) {
					// An existing file is kept; the asset is copied, under the lock, only when the
					// file is missing.
					if (!File.Exists (filepath)) {
						FileUtil.CopyAssetNoBackup ("localization", "json", filepath);
					}
				}
				return filepath;
			}
		}

		protected JObject _localizationInfo;
		protected JObject _englishData;
		protected JObject _currentLanguageData;

		public Localizer()
		{
			string path = LocalizationFilePath;
			if (File.Exists (path)) {
				try {
					using (StreamReader file = new StreamReader (path)) {
						JsonReader reader = new JsonTextReader(file);
						_localizationInfo = JToken.Load(reader) as JObject;
						file.Close();
					}
				} catch (Exception e) {
					ErrorUtil.LogError(e, "Caught exception while reading localization file");
				}
			}

			_englishData = (JObject) _localizationInfo["en"];

			SetCurrentLanguage (CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
		}

		public void SetCurrentLanguage(string code)
		{
			// A code absent from the file leaves the data null, so every lookup falls back to
			// English; for example, when "fr" has no entry.
			_currentLanguageData = (JObject) _localizationInfo [code];
		}

		public bool Exists(string key)
		{
			string localizedString = null;
			if (_currentLanguageData != null) {
				localizedString = (string) _currentLanguageData[key];
			}

			if (localizedString == null) {
				localizedString = (string) _englishData[key];
			}

			return localizedString != null;
		}

		public string String(string key)
		{
			string localizedString = null;
			if (_currentLanguageData != null) {
				localizedString = (string) _currentLanguageData[key];
			}

			if (localizedString == null) {
				localizedString = (string) _englishData[key];
			}

			// When neither language has the key, a placeholder message is returned instead of
			// null; Exists tells the two cases apart.
			if (localizedString == null) {
				localizedString = string.Format("Key '{0}' not found", key);
			}

			return localizedString;
		}

		public string String(string key, params string[] replacements)
		{
			string localizedString = String(key);
			// Replacements are flat name/value pairs: ("count", "3") turns every "{count}" into
			// "3". An odd count throws.
			if (replacements != null) {
				if (replacements.Length % 2 != 0) {
					throw new ArgumentException("replacements must have an equal number of replacements and values");
				}

				for (int i = 0; i < replacements.Length; i += 2) {
					string findString = string.Format("{{{0}}}", replacements[i]);
					string replaceText = replacements[i + 1];
					localizedString = localizedString.Replace(findString, replaceText);
				}
			}
			return localizedString;
		}

		static readonly object _lockPoint = new object ();
		protected static Localizer _theLocalizer = null;
	}
}
