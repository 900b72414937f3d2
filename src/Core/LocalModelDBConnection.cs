/*
 * Opens a read-write local SQLite database in the documents folder through one lazily created
 * shared instance. On a new file it creates a table for each direct LocalModel subclass. Lookups
 * by client GUID, synchronized and pending queries, and place searches run under LockPoint. The
 * private builders return lazy TableQuery objects, which the public callers execute inside their
 * own lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using SQLite;

namespace zalraRen.Core
{
	public class LocalModelDBConnection : DBConnection
	{
		public static LocalModelDBConnection DBConnection {
			get {
				lock (_localDBConnectionLockPoint) {
					if (_localDbConnection == null) {
						_localDbConnection = new LocalModelDBConnection();
					}

					return _localDbConnection;
				}
			}
		}

		public LocalModelDBConnection() : base("local_database")
		{
			// OpenFlags checks this path to decide whether to add Create.
			_filePath = System.IO.Path.Combine (FileUtil.GetDocumentsPath(), "local_database.sqlite3");
		}

		protected override SQLiteOpenFlags OpenFlags {
			get {
				// A missing file gives ReadWrite | Create; an existing file gives ReadWrite only.
				SQLiteOpenFlags flags = SQLiteOpenFlags.ReadWrite;

				if (!FileUtil.FileExists(_filePath)) {
					flags |= SQLiteOpenFlags.Create;
				}

				return flags;
			}
		}

		private static IList<Type> GetSubTypes<T>() {
			var assembly = Assembly.GetExecutingAssembly ();
			// Only direct subclasses of T in this assembly that have a public parameterless
			// constructor qualify, so deeper descendants are skipped.
			IList<Type> ret = assembly.GetTypes().Where(t => t.BaseType == typeof(T) && t.GetConstructor(System.Type.EmptyTypes) != null).ToList();
			return ret;
		}

		protected override void InitializeNewDatabase() {
			var types = GetSubTypes<LocalModel> ();
			foreach (System.Type subClass in types) {
				// Only tables that CreateTable reports as created are logged.
				if (_connection.CreateTable(subClass) > 0) {
					Console.WriteLine("  Created Table {0}", subClass.Name);
				}
			}
		}

		public T GetModelWithGuid<T>(Guid guid) where T : LocalModel, new() {
			T obj = null;

			try {
				lock (LockPoint) {
					// Any failure, including no matching row, is logged as a warning and null is
					// returned.
					obj = Connection.Get<T>(m => m.ClientGuid.Equals(guid));
				}
			} catch (Exception e) {
				ErrorUtil.LogWarn(e, "GetModelWithGuid: Couldn't find {0} with GUID {1}", typeof(T).Name, guid);
			}

			return obj;
		}

		public T TryGetModelWithGuid<T>(Guid guid) where T : LocalModel, new() {
			T obj = null;

			try {
				lock (LockPoint) {
					// Unlike GetModelWithGuid, failures here are swallowed without logging.
					obj = Connection.Get<T>(m => m.ClientGuid.Equals(guid));
				}
			} catch (Exception) {
			}

			return obj;
		}

		public LocalModel GetModelWithGuidOfType(Guid guid, Type type)
		{
			lock (LockPoint) {
				TableMapping map = Connection.GetMapping (type);

				// The GUID is bound as a parameter, and First throws if no row matches.
				var query = string.Format ("select * from \"{0}\" where \"{1}\" = ?", map.TableName, "client_guid");
				var obj = Connection.Query (map, query, guid).First (); // since the object is in a parent we won't get a derived type here; the caller must resolve this if wants to use a derived type

				return obj as LocalModel;
			}
		}

		private TableQuery<T> GetSynchronizedObjectsTableQuery<T>() where T : LocalModel, new() {
			lock (LockPoint) {
				// The query is lazy and runs only when the caller's Count or ToList executes, so
				// callers hold LockPoint too; the lock is re-entrant.
				TableQuery<T> objects = Connection.Table<T> ().Where (t => t.SynchronizedToServer == true);
				return objects;
			}
		}

		public int SynchronizedCount<T>() where T : LocalModel, new() {
			lock (LockPoint) {
				return GetSynchronizedObjectsTableQuery<T> ().Count ();
			}
		}

		public List<T> GetSynchronizedObjects<T>() where T : LocalModel, new() {
			lock (LockPoint) {
				return GetSynchronizedObjectsTableQuery<T>().ToList ();
			}
		}

		private TableQuery<T> GetSynchronizeObjectsTableQuery<T>() where T : LocalModel, new() {
			lock (LockPoint) {
				// Selects rows still pending, that is, not yet synchronized to the server.
				TableQuery<T> objects = Connection.Table<T> ().Where (t => t.SynchronizedToServer == false);
				return objects;
			}
		}

		public List<T> SynchronizeObjects<T>() where T : LocalModel, new() {
			lock (LockPoint) {
				return GetSynchronizeObjectsTableQuery<T> ().ToList ();
			}
		}

		public int SynchronizeObjectsCount<T>() where T : LocalModel, new() {
			lock (LockPoint) {
				return GetSynchronizeObjectsTableQuery<T> ().Count ();
			}
		}

		public List<LocalPlace> GetPlacesInBounds(double minLat, double minLng, double maxLat, double maxLng, int maxCount = 0, PlaceFilter filter = null) {
			lock (LockPoint) {
				// Bounds are inclusive on both axes.
				TableQuery<LocalPlace> query = Connection.Table<LocalPlace> ().Where (v =>
					v.Latitude >= minLat &&
					v.Latitude <= maxLat &&
					v.Longitude >= minLng &&
					v.Longitude <= maxLng);

				if (filter != null) {
					query = query.Where (p => filter.PermittedCategoryIds.Contains (p.PlaceCategoryId));
				}

				// A maxCount of 0 or less means no limit; 50 caps the list at 50 unordered rows.
				if (maxCount > 0) {
					query = query.Take (maxCount);
				}

				return query.ToList ();
			}
		}

		public List<LocalCheckIn> GetLocalCheckInPage(int pageCount, int offset) {
			return Connection.Table<LocalCheckIn> ().OrderByDescending (c => c.When).Take (pageCount).Skip (offset).ToList ();
		}

		public void Vacuum() {
			// VACUUM rebuilds the file to reclaim free pages; the LocalImage type argument and the
			// returned list go unused.
			Connection.Query<LocalImage> ("VACUUM");
		}

		protected static object _localDBConnectionLockPoint = new object();
		protected static LocalModelDBConnection _localDbConnection = null;
	}
}
