/*
 * Keeps the app's settings in one JSON object held in memory. It is loaded at construction from
 * preferences.json in the documents folder, then topped up with any keys missing from the bundled
 * default_preferences asset. Each typed property reads its key from that object, and each setter
 * changes the object and then rewrites the whole file, so there is no separate save call. One
 * shared instance is created lazily through thePreferences. The place category filter and the set
 * of known category ids are also cached in fields, and reading the filter adds categories not seen
 * before and saves the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Json;
using System.Collections.Generic;

namespace zalraRen.Core
{
    public class DevicePreferences
    {
        /// <summary>
        /// Cache for the filter getter; null means it has not been built yet, or was set to null,
        /// and it is rebuilt from the stored ids on the next read.
        /// </summary>
        protected List<PlaceCategory> permittedPlaceCategories;
        /// <summary>
        /// Root object that every property reads and writes; after construction it holds the saved
        /// keys plus any defaults they lacked.
        /// </summary>
        protected JsonObject preferences = null;

        //Singleton
        protected static DevicePreferences instance;
        /// <summary>
        /// Creates the instance on first access; the lock on the type stops two threads from each
        /// building one and reading the file twice.
        /// </summary>
        public static DevicePreferences thePreferences
        {
            get
            {
                lock (typeof(DevicePreferences))
                {
                    if (instance == null)
                    {
                        instance = new DevicePreferences();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Cache of category ids already seen; an empty set counts as not loaded, so the getter
        /// reloads from preferences for as long as it stays empty.
        /// </summary>
        protected HashSet<int> knownPlaceCategoryIds = new HashSet<int>();

        /// <summary>
        /// The file and asset reads run synchronously here, so the first access to thePreferences
        /// pays for them.
        /// </summary>
        public DevicePreferences()
        {
            ReadPreferences();
        }

        protected string PreferencesPath
        {
            get
            {
                string documentsPath = FileUtil.GetDocumentsPath();
                string preferencesFile = "preferences.json";
                return Path.Combine(documentsPath, preferencesFile);
            }
        }

        /// <summary>
        /// Loads saved settings first, then defaults, and merges them so a saved value wins over
        /// the default for the same key.
        /// </summary>
        protected void ReadPreferences()
        {
            lock (this)
            {
                var path = PreferencesPath;
                // With no file, or a failed parse, or a root that is not an object (the as cast
                // then gives null), preferences stays null and the defaults are used whole below.
                if (File.Exists(path))
                {
                    try
                    {
                        using (var reader = new StreamReader(path))
                        {
                            preferences = JsonValue.Load(reader) as JsonObject;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorUtil.LogError(e, "Caught exception reading device preferences");
                    }
                }

                JsonObject defaultPreferences = null;
                try
                {
                    using (var stream = FileUtil.GetAssetStream("default_preferences", "json"))
                    {
                        defaultPreferences = JsonValue.Load(stream) as JsonObject;
                    }
                }
                catch (Exception e)
                {
                    ErrorUtil.LogError(e, "Caught exception while reading default preferences");
                    // An unreadable asset leaves an empty object, so the merge adds nothing and
                    // the indexer-based properties then have no key to find.
                    defaultPreferences = new JsonObject();
                }

                if (preferences == null)
                {
                    preferences = defaultPreferences;
                }
                else
                {
                    // Only keys absent from the saved file are copied: saved {units} plus defaults
                    // {units, autoSynchronize} keeps the saved units and gains autoSynchronize.
                    foreach (var pair in defaultPreferences)
                    {
                        if (!preferences.ContainsKey(pair.Key))
                        {
                            preferences.Add(pair);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the file with the full current object; IO exceptions are not caught here and
        /// surface through whichever setter called it.
        /// </summary>
        protected void WritePreferences()
        {
            lock (this)
            {
                using (var writer = new StreamWriter(PreferencesPath))
                {
                    preferences.Save(writer);
                }
            }
        }

        /// <summary>
        /// Read with TryGetValue and cast straight to double, so it depends on a latitude key being
        /// present, normally from the defaults.
        /// </summary>
        public double Latitude
        {
            get
            {
                preferences.TryGetValue("latitude", out JsonValue val);
                return (double)val;
            }
            set
            {
                // Removing first lets Add succeed, since Add does not replace an existing key the
                // way the indexer setters further down do.
                preferences.Remove("latitude");
                preferences.Add(new KeyValuePair<string, JsonValue>("latitude", new JsonPrimitive(value)));
                WritePreferences();
            }
        }

        public double Longitude
        {
            get
            {
                preferences.TryGetValue("longitude", out JsonValue val);
                return (double)val;
            }
            set
            {
                preferences.Remove("longitude");
                preferences.Add(new KeyValuePair<string, JsonValue>("longitude", new JsonPrimitive(value)));
                WritePreferences();
            }
        }

        public GPSUnitsType GpsUnits
        {
            get
            {
                preferences.TryGetValue("gpsformat", out JsonValue val);
                // Holds the enum member name written by the setter below.
                string gpsString = (string)val;
                // Map the legacy unit types to latest types
                if (gpsString.IndexOf("Hemisphere_H") == 0)
                    gpsString = gpsString.Replace("Hemisphere_H", "Hemisphere_D");
                // Enum.Parse throws if the stored name, after the rename above, matches no
                // GPSUnitsType member.
                return (GPSUnitsType)Enum.Parse(typeof(GPSUnitsType), gpsString);
            }
            set
            {
                var val = value.ToString();
                preferences.Remove("gpsformat");
                preferences.Add(new KeyValuePair<string, JsonValue>("gpsformat", new JsonPrimitive(val)));
                WritePreferences();
            }
        }

        /// <summary>
        /// Advances to the member after the current one in Enum.GetValues order and saves it. From
        /// the last member there is nothing after the match, so nextGpsUnitsType keeps its start
        /// value and the choice wraps to the first: with members A, B, C, A gives B and C gives A.
        /// </summary>
        public GPSUnitsType NextGpsUnitsOption() 
        {
            var currentGpsUnits = GpsUnits;
            var allGpsUnitsTypes = (GPSUnitsType[])Enum.GetValues(typeof(GPSUnitsType));
            var nextGpsUnitsType = allGpsUnitsTypes[0];
            var foundMatch = false;
            foreach (var possibleUnits in allGpsUnitsTypes)
            {
                if (foundMatch)
                {
                    nextGpsUnitsType = possibleUnits;
                    break;
                }
                if (currentGpsUnits == possibleUnits)
                {
                    foundMatch = true;
                }
            }
            // Goes through the setter so the new choice is written to the file before it is
            // returned.
            GpsUnits = nextGpsUnitsType;
            return nextGpsUnitsType;
        }

        public UnitsType Units
        {
            get
            {
                preferences.TryGetValue("units", out JsonValue val);
                return (UnitsType)Enum.Parse(typeof(UnitsType), (string)val);
            }
            set
            {
                var val = value.ToString();
                preferences.Remove("units");
                preferences.Add(new KeyValuePair<string, JsonValue>("units", new JsonPrimitive(val)));
                WritePreferences();
            }
        }

        /// <summary>
        /// Same cycling as NextGpsUnitsOption, applied to UnitsType and saved through Units.
        /// </summary>
        public UnitsType NextUnitsOption() 
        {
            var currentUnits = Units;
            var allUnitsTypes = (UnitsType[])Enum.GetValues(typeof(UnitsType));
            var nextUnitsType = allUnitsTypes[0];
            var foundMatch = false;
            foreach (var possibleUnits in allUnitsTypes)
            {
                if (foundMatch)
                {
                    nextUnitsType = possibleUnits;
                    break;
                }
                if (currentUnits == possibleUnits)
                {
                    foundMatch = true;
                }
            }
            Units = nextUnitsType;
            return nextUnitsType;
        }

        public string Email
        {
            get
            {
                preferences.TryGetValue("email", out JsonValue val);
                return (string)val;
            }
            set
            {
                preferences.Remove("email");
                preferences.Add(new KeyValuePair<string, JsonValue>("email", new JsonPrimitive(value)));
                WritePreferences();
            }
        }

        public string BlogUrl
        {
            get
            {
                preferences.TryGetValue("blog", out JsonValue val);
                return (string)val;
            }
            set
            {
                preferences.Remove("blog");
                preferences.Add(new KeyValuePair<string, JsonValue>("blog", new JsonPrimitive(value)));
                WritePreferences();
            }
        }

        /// <summary>
        /// From here on the getters read through the indexer, so each key must be present, which
        /// means supplied by the saved file or merged in from the defaults; the indexer setter
        /// replaces a value without a separate remove step.
        /// </summary>
        public bool CreatePlaceWizard
        {
            get
            {
                return (bool)preferences["createPlaceWizard"];
            }
            set
            {
                preferences["createPlaceWizard"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        public bool AutoSynchronize
        {
            get
            {
                return (bool)preferences["autoSynchronize"];
            }
            set
            {
                preferences["autoSynchronize"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        public int CurrentTripId
        {
            get
            {
                return (int)preferences["currentTripId"];
            }
            set
            {
                preferences["currentTripId"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        /// <summary>
        /// The token values are kept in the same preferences.json as every other setting and
        /// written with it on each change.
        /// </summary>
        public string OauthAccessToken
        {
            get
            {
                return (string)preferences["oauthAccessToken"];
            }
            set
            {
                preferences["oauthAccessToken"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        public string OauthRefreshToken
        {
            get
            {
                return (string)preferences["oauthRefreshToken"];
            }
            set
            {
                preferences["oauthRefreshToken"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        public string OauthTokenType
        {
            get
            {
                return (string)preferences["oauthTokenType"];
            }
            set
            {
                preferences["oauthTokenType"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        public bool OfflineMapsEnabled
        {
            get
            {
                return (bool)preferences["offlineMapsEnabled"];
            }
            set
            {
                preferences["offlineMapsEnabled"] = new JsonPrimitive(value);
                WritePreferences();
            }
        }

        /// <summary>
        /// A missing key and a JSON null both fall back to the code MEX before the lookup in
        /// Country.
        /// </summary>
        public Country Country 
        {
            get 
            {
                JsonValue value = null;
                string code = null;
                preferences.TryGetValue("country", out value);
                if (value != null)
                {
                    code = (string)value;
                }
                if (code == null)
                {
                    code = "MEX";
                }
                return Country.GetCountryWithCode(code);
            }
            set
            {
                // Only the country's Code is stored; the getter turns it back into a Country
                // through GetCountryWithCode.
                preferences["country"] = new JsonPrimitive(value.Code);
                WritePreferences();
            }
        }

        /// <summary>
        /// Backed by the knownPlaceCategoryIds field, which this property loads lazily and which
        /// the setter refills in place.
        /// </summary>
        protected HashSet<int> KnownPlaceCategoryIds
        {
            get
            {
                if (knownPlaceCategoryIds.Count == 0) 
                {
                    JsonValue value = null;
                    preferences.TryGetValue("known_place_category_ids", out value);
                    if (value != null)
                    {
                        // The stored value must be a JSON array of numbers; each element is cast
                        // to int.
                        var serverIds = (value as JsonArray).Select(json => (int)json);
                        knownPlaceCategoryIds.UnionWith(serverIds);
                    }
                }

                return knownPlaceCategoryIds;
            }
            set
            {
                // Clears and refills the same HashSet object instead of replacing it, so any
                // reference taken from the getter sees the new ids.
                knownPlaceCategoryIds.Clear();
                knownPlaceCategoryIds.UnionWith(value);
                var jsonArray = new JsonArray();
                foreach (int serverId in knownPlaceCategoryIds)
                {
                    jsonArray.Add(serverId);
                }
                preferences["known_place_category_ids"] = jsonArray;
                WritePreferences();
            }
        }

        /// <summary>
        /// Returns ids of categories in PlaceCategory.PlaceCategories that were not in the known
        /// set, then records the full current list as known, so each id is reported as new only
        /// once. On the first call ever nothing is stored, the known set is empty and every
        /// category id comes back as new.
        /// </summary>
        public HashSet<int> UpdateNewCategories()
        {
            var allServerIds = PlaceCategory.PlaceCategories.Select(c => c.ServerModelId);
            var knownIds = KnownPlaceCategoryIds;
            // ToHashSet evaluates the difference now; a deferred query would run after the setter
            // below had refilled the set that knownIds points to, and would find nothing new.
            var newIds = allServerIds.Except(knownIds).ToHashSet();

            // This write happens on every call, so every read of PermittedPlaceCategoryFilter also
            // saves the preferences file.
            KnownPlaceCategoryIds = allServerIds.ToHashSet();

            return newIds;
        }

        /// <summary>
        /// Returns the permitted categories, cached in permittedPlaceCategories after the first
        /// read.
        /// </summary>
        public IEnumerable<PlaceCategory> PermittedPlaceCategoryFilter 
        {
            get
            {
                if (permittedPlaceCategories == null) 
                {
                    JsonValue value = null;
                    preferences.TryGetValue("place_category_filter", out value);
                    if (value != null)
                    {
                        // Stored ids are matched against the current category list, so ids of
                        // categories that no longer exist drop out and the result keeps
                        // PlaceCategories order.
                        var filterCategoryIds = (value as JsonArray).Select(json => (int)json);
                        var filterCategoryIdsSet = new HashSet<int>(filterCategoryIds);
                        permittedPlaceCategories = PlaceCategory.PlaceCategories.Where(category => filterCategoryIdsSet.Contains(category.ServerModelId)).ToList();
                    }

                    // No stored filter, or one matching no current category, means every category
                    // is permitted.
                    if (permittedPlaceCategories == null || permittedPlaceCategories.Count == 0) 
                    {
                        permittedPlaceCategories = new List<PlaceCategory>(PlaceCategory.PlaceCategories);
                    }
                }

                // Categories that appeared since the last read are added to the filter and saved with
                // it, so a newly introduced category is shown by default rather than hidden.
                if (permittedPlaceCategories != null) 
                {
                    var newCategoryIds = UpdateNewCategories();
                    // Example: known ids {1, 2}, current categories {1, 2, 3}, filter {1}.
                    // UpdateNewCategories returns {3}, none of it is already permitted, so
                    // category 3 is appended and the filter is saved as [1, 3], while category 2
                    // stays out.
                    newCategoryIds.ExceptWith(permittedPlaceCategories.Select(c => c.ServerModelId));
                    if (newCategoryIds.Count > 0) 
                    {
                        permittedPlaceCategories.AddRange(PlaceCategory.PlaceCategories.Where(category => newCategoryIds.Contains(category.ServerModelId)));
                        // Assigning through the setter copies the list into a new one and writes
                        // it to the file.
                        PermittedPlaceCategoryFilter = permittedPlaceCategories;
                    }
                }

                return permittedPlaceCategories;
            }
            set
            {
                if (value != null) 
                {
                    // Copies the given categories into a new list, so later changes to the
                    // caller's collection do not reach the cache.
                    permittedPlaceCategories = new List<PlaceCategory>(value);
                }
                else 
                {
                    permittedPlaceCategories = null;
                }

                JsonArray jsonCategories = null;
                if (permittedPlaceCategories != null)
                {
                    jsonCategories = new JsonArray();
                    foreach (var category in permittedPlaceCategories) 
                    {
                        jsonCategories.Add(category.ServerModelId);
                    }
                }
                // A null value is stored as a JSON null, which the getter treats like no stored
                // filter and answers with all categories. An empty list stays the cached empty
                // result for this instance, while a later fresh load of the stored empty array
                // falls back to all categories.
                preferences["place_category_filter"] = jsonCategories;
                WritePreferences();
            }
        }
    }
}
