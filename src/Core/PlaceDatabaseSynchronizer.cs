/*
 * Keeps downloadable databases in step with the server. A check compares each server entry's
 * decompressed fingerprint with the MD5 of the local database of the same dbtype and queues those
 * that differ. DownloadNewPlaceDatabase then fetches the head of the queue as a gzip file, checks
 * its compressed MD5, and decompresses it. The result replaces the database file under that
 * connection's own lock. Each success removes the head and starts the next download until the
 * queue is empty. Status and download progress changes both raise StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;


namespace zalraRen.Core {
	/// <summary>
	/// Pairs a local connection with its server JSON entry; the properties read fields of that
	/// entry.
	/// </summary>
	public class PlaceDBSynchronizeItem {
		public DBConnection db;
		public Newtonsoft.Json.Linq.JObject info;

		public PlaceDBSynchronizeItem(DBConnection db, Newtonsoft.Json.Linq.JObject info) {
			this.db = db;
			this.info = info;
		}

		public string ExpectedMD5 {
			get {
				return (string)info["dbfile_decompressed_fingerprint"];
			}
		}

		/// <summary>
		/// Fingerprint of the gzip file, compared in OnFileDownloaded against the MD5 of the
		/// downloaded file.
		/// </summary>
		public string ExpectedCompressedMD5 {
			get {
				return (string)info["dbfile_fingerprint"];
			}
		}

		/// <summary>
		/// Byte count; GetDatabaseInfoString divides the sum by 1024 squared to show megabytes.
		/// </summary>
		public int DownloadSize {
			get {
				return (int)info["dbfile_file_size"];
			}
		}
	}

	public class PlaceDatabaseSynchronizer {

		private static readonly object _lockPoint = new object();

		public static object LockPoint {
			get {
				return _lockPoint;
			}
		}

		protected static PlaceDatabaseSynchronizer _theSynchronizer = null;

		public static PlaceDatabaseSynchronizer theSynchronizer {
			get {
				if (_theSynchronizer == null) {
					_theSynchronizer = new PlaceDatabaseSynchronizer();
				}
				return _theSynchronizer;
			}
		}
			
		public enum Status {
			None,
			ErrorNoInternetConnection,
			CheckingServerVersion,
			ErrorContactingServer,
			NewPlaceDatabaseAvailable,
			PlaceDatabaseUpToDate,
			DownloadingPlaceDatabase,
			PlaceDatabaseDownloadError,
			PlaceDatabaseDownloadFailedIntegrityCheck
		}
			
		public PlaceDatabaseSynchronizer() {
			_databasesToUpdate = new List<PlaceDBSynchronizeItem>();
		}

		public event EventHandler<PlaceDatabaseSynchronizer> StatusChanged;

		protected Status _status;
		/// <summary>
		/// Queue of outdated databases; the first entry is always the one being downloaded, and it
		/// is replaced wholesale by each successful check.
		/// </summary>
		protected List<PlaceDBSynchronizeItem> _databasesToUpdate;
		protected double _downloadProgress;
		/// <summary>
		/// Sent as the v query parameter of the version check.
		/// </summary>
		private const string MOBILE_DATABASE_VERSION = "2";

		protected Status status {
			get {
				return _status;
			}
			// Raises StatusChanged on each assignment without locking here; the callers shown hold
			// LockPoint.
			set {
				_status = value;
				NotifyStatusChanged();
			}
		}

		public Status theStatus {
			get {
				return _status;
			}
		}

		public bool IsIdle {
			get {
				lock (LockPoint) {
					return (status != Status.DownloadingPlaceDatabase && status != Status.CheckingServerVersion);
				}
			}
		}

		protected double downloadProgress {
			get {
				return _downloadProgress;
			}
			// Every progress update also raises StatusChanged so listeners can refresh the
			// percentage in StatusString.
			set {
				_downloadProgress = value;
				NotifyStatusChanged();
			}
		}

		protected void NotifyStatusChanged() {
			lock (LockPoint) {
				if (StatusChanged != null) {
					StatusChanged(this, this);
				}
			}
		}

		public string StatusString {
			get {
				lock (LockPoint) {
					string statusStr = "Unknown";
					switch (status) {
					case Status.None:
						statusStr = "Idle";
						break;
					case Status.ErrorNoInternetConnection:
						statusStr = "Error: Unable to connect to server";
						break;
					case Status.CheckingServerVersion:
						statusStr = "Checking for newer versions";
						break;
					case Status.ErrorContactingServer:
						statusStr = "Unable to contact server";
						break;
					case Status.NewPlaceDatabaseAvailable:
						statusStr = "A new database is available";
						break;
					case Status.PlaceDatabaseUpToDate:
						statusStr = "Database is up to date";
						break;
					case Status.DownloadingPlaceDatabase:
						// Example: progress 0.426 gives "Downloading database (43%)".
						statusStr = String.Format("Downloading database ({0}%)", (downloadProgress * 100.0).ToString ("N0"));
						break;
					case Status.PlaceDatabaseDownloadError:
						statusStr = "Error downloading place database";
						break;
					case Status.PlaceDatabaseDownloadFailedIntegrityCheck:
						statusStr = "Database download error; failed integrity check";
						break;
					}
					return statusStr;
				}
			}
		}

		public string GetDatabaseInfoString() {
			int dbCount = _databasesToUpdate.Count;
			// Example: two items of 3,145,728 and 1,048,576 bytes sum to 4,194,304, which divided
			// by 1,048,576 gives "Total Download Size: 4.0 MB".
			double mb = GetServerDatabaseSize() / (1024.0*1024.0);
 
			return string.Format("Items Out of Date: {0}\nTotal Download Size: {1} MB", dbCount, mb.ToString ("N1"));
		}

		public int GetServerDatabaseSize() {
			int size = 0;
			foreach (PlaceDBSynchronizeItem psd in _databasesToUpdate) {
				size += psd.DownloadSize;
			}
			return size;
		}

		public void CheckForNewPlaceDatabase(Action<JsonHttpResponse> responseAction=null) {
			lock (LockPoint) {
				// Ignored while a check or download is outstanding; error and up-to-date states
				// count as idle.
				if (IsIdle) {
					status = Status.CheckingServerVersion;
					string url = String.Format ("api/v1/mobile_databases/latest_all?v={0}", MOBILE_DATABASE_VERSION);
					// The callback takes the lock and updates the queue and status before calling
					// responseAction, so the action sees the new status.
					Network.theNetwork.HttpGet (url, null, (JsonHttpResponse response) => {
						lock (LockPoint) {
							OnGetLatestMobileDatabase (response);
							if (responseAction != null) {
								responseAction(response);
							}
						}
					});
				}
			}
		}

		public void DownloadNewPlaceDatabase() {
			lock (LockPoint) {
				// Only valid after a check found at least one outdated database, which guarantees
				// the queue has a head.
				if (status == Status.NewPlaceDatabaseAvailable) {
					status = Status.DownloadingPlaceDatabase;
					string url = (string)_databasesToUpdate.First().info["url"];
					string libraryPath = FileUtil.GetLibraryPath();
					string destFilename = "database.sqlite3.gz";
					string destFilePath = Path.Combine(libraryPath, destFilename);
					// Every download uses the same path, so any leftover file from an earlier
					// attempt is removed first.
					FileUtil.Delete(destFilePath);
					downloadProgress = 0.0;
					Network.theNetwork.HttpDownloadFile(url, destFilePath, OnFileDownloaded, OnFileDownloadProgress);
				}
			}
		}

		protected void OnGetLatestMobileDatabase(JsonHttpResponse response) {
			lock (LockPoint) {
				if (response.success) {
					JArray arr = (JArray)response.responseObject["databases"];
					Dictionary<string, DBConnection> dbs = DBConnection.Databases;
					List<PlaceDBSynchronizeItem> needToUpdateItems = new List<PlaceDBSynchronizeItem>();
					// An entry is skipped when it has no dbtype, no local database of that type,
					// or no fingerprint; otherwise it is queued when its fingerprint differs from
					// the local MD5.
					foreach (JObject obj in arr) {
						string md5 = "<null>";
						string dbtype = "<null>";
						if (obj["dbfile_decompressed_fingerprint"] != null) {
							md5 = (string)obj["dbfile_decompressed_fingerprint"];
						}
						if (obj["dbtype"] != null) {
							dbtype = (string)obj["dbtype"];
						}

						if (dbtype != "<null>") {
							DBConnection localDB = null;
							dbs.TryGetValue (dbtype, out localDB);
							// If we need a copy
							if (localDB != null) {
								string ourMD5 = localDB.MD5();
								if (md5 != "<null>")  {
									// If the md5 doesn't match, we need to update our db
									if (md5 != ourMD5) {
										needToUpdateItems.Add (new PlaceDBSynchronizeItem(localDB, obj));
									}
								}
							}
						}
					}
					_databasesToUpdate.Clear ();
					_databasesToUpdate.AddRange(needToUpdateItems);
					if (needToUpdateItems.Count > 0) {
						status =  Status.NewPlaceDatabaseAvailable;
					} else {
						status = Status.PlaceDatabaseUpToDate;
					}
				} else {
					status = Status.ErrorContactingServer;
				}
			}
		}

		protected void OnFileDownloadProgress(NetworkDownloadInfo dlInfo) {
			lock (LockPoint) {
				downloadProgress = dlInfo.progress;
			}
		}

		protected void OnFileDownloaded(NetworkDownloadInfo dlInfo) {
			lock (LockPoint) {
				PlaceDBSynchronizeItem item = _databasesToUpdate.First();
				string expectedMD5 = item.ExpectedCompressedMD5;
				// Mismatch deletes the download and stops; the head stays queued, so a later
				// DownloadNewPlaceDatabase fetches it again.
				if (dlInfo.destFileMD5 != expectedMD5)  {
					Console.WriteLine ("PlaceDatabaseSynchronizer: MD5s don't match: {0} - {1}", dlInfo.destFileMD5, expectedMD5);
					FileUtil.Delete (dlInfo.destFilePath);
					status = Status.PlaceDatabaseDownloadFailedIntegrityCheck;
				} else {
					Console.WriteLine ("PlaceDatabaseSynchronizer: Updating database...");
					string libraryPath = FileUtil.GetLibraryPath();
					string tempDBFilename = "database.sqlite3";
					string tempDBFilePath = Path.Combine(libraryPath, tempDBFilename);
					FileUtil.Delete(tempDBFilePath);

					try {
						string dbFilePath = item.db.FilePath;
						// This is a gzip archive of database.sqlite3
						FileUtil.Decompress (dlInfo.destFilePath, tempDBFilePath);
						// This will take the database from temp and move it to it's normal path
						lock (item.db.LockPoint) {
							item.db.CloseConnection ();
							FileUtil.Delete (dbFilePath);
							FileUtil.Move (tempDBFilePath, dbFilePath);
							FileUtil.SetSkipBackup (dbFilePath, true);
							Console.WriteLine ("PlaceDatabaseSynchronizer: Resetting DB connection...");
							item.db.ResetConnection ();
							Console.WriteLine ("PlaceDatabaseSynchronizer: Done");
						}
						FileUtil.Delete (dlInfo.destFilePath);
						Console.WriteLine ("PlaceDatabaseSynchronizer: Notifying local db of new place database...");
						LocalPlace.NewServerDatabaseDownloaded ();
						Console.WriteLine ("PlaceDatabaseSynchronizer: Done");
						// The head is removed only after a successful swap, so a failure leaves
						// the same database to retry.
						_databasesToUpdate.RemoveAt(0);
						if (_databasesToUpdate.Count == 0) {
							status = Status.PlaceDatabaseUpToDate;
						} else {
							// Assigned to the field to avoid a StatusChanged for this passing
							// state; DownloadNewPlaceDatabase requires it, then sets Downloading
							// and raises the event.
							this._status = Status.NewPlaceDatabaseAvailable;
							this.DownloadNewPlaceDatabase();
						}
					} catch (Exception e) {
						ErrorUtil.LogError (e, "Error updating db file: {0}");
						status = Status.PlaceDatabaseDownloadError;
					}
				}
			}
		}
	}

}
