/*
 * Pushes locally recorded places, check-ins, corrections, issues and images to the server, and
 * copies server check-ins that are missing locally into the local store. A push sends all
 * non-image records in one JSON POST. Its response handler writes server ids back into the local
 * models. Images then go up one per request, each response callback starting the next, until none
 * remain. Progress lives in one shared status whose every assignment raises StatusChanged, and
 * most members, the network callbacks included, take the static LockPoint.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Reachability;
using Xamarin.Forms;
using System.Drawing;


//
// Check-in synchronization
//
// 1. Call CheckForNewSynchronizeObjects(); (can be called often)
//		If status is SynchronizingNeeded, move to next step.
// 2. Call SynchronizeToServer();
//

/// <summary>
/// Synchronize LocalModel back to server
/// </summary>

namespace zalraRen.Core {
	public class ObjectSynchronizer {

		/// <summary>
		/// One lock for the singleton getter and all locked members; C# locks are reentrant, so
		/// nested calls on one thread, such as CheckForNewSynchronizeObjects reading IsIdle, do not
		/// block themselves.
		/// </summary>
		private static readonly object _lockPoint = new object();

		public static object LockPoint {
			get {
				return _lockPoint;
			}
		}

		protected static ObjectSynchronizer _theSynchronizer = null;

		/// <summary>
		/// Lazily created under the shared static LockPoint, so two threads reaching this at once
		/// get the same instance.
		/// </summary>
		public static ObjectSynchronizer theSynchronizer {
			get {
				lock (LockPoint) {
					if (_theSynchronizer == null) {
						_theSynchronizer = new ObjectSynchronizer();
					}
				}
				return _theSynchronizer;
			}
		}

		public enum Status {
			None,
			ErrorNoInternetConnection,
			SynchronizingNeeded,
			Synchronizing,
			SynchronizingError,
			SynchronizingImages,
			SynchronizingImagesError,
			Synchronized,
			ErrorNotLoggedIn,
		}

		protected string _lastErrorMessage;

		public string LastErrorMessage {
			get {
				return _lastErrorMessage;
			}
		}

		protected Status _status;

		/// <summary>
		/// Every assignment raises StatusChanged, even when the value is unchanged; handlers
		/// therefore run while LockPoint is held.
		/// </summary>
		protected Status status {
			get {
				return _status;
			}
			set {
				lock (LockPoint) {
					_status = value;
					NotifyStatusChanged();
				}
			}
		}

		/// <summary>
		/// Public read-only view of the status; unlike the protected property it reads the field
		/// without taking the lock.
		/// </summary>
		public Status theStatus {
			get {
				return _status;
			}
		}

		/// <summary>
		/// Sender and argument are both this synchronizer, so handlers read theStatus or
		/// StatusString from it.
		/// </summary>
		public event EventHandler<ObjectSynchronizer> StatusChanged;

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
					// "Unknown" survives only for a value outside the listed enum members.
					string statusStr = "Unknown";

					switch (status) {
					case Status.None:
						statusStr = "Idle";
						break;
					case Status.ErrorNoInternetConnection:
						statusStr = "Error: Unable to connect to server";
						break;
					case Status.SynchronizingNeeded:
						statusStr = "Synchronization needed";
						break;
					case Status.Synchronizing:
						statusStr = "Synchronizing to server";
						break;
					case Status.SynchronizingError:
						statusStr = "Synchronization error";
						break;
					case Status.SynchronizingImages:
						statusStr = "Synchronizing images to server";
						break;
					case Status.SynchronizingImagesError:
						statusStr = "Image synchronization error";
						break;
					case Status.Synchronized:
						statusStr = "Completely synchronized";
						break;
					case Status.ErrorNotLoggedIn:
						statusStr = "User not logged in";
						break;
					}

					return statusStr;
				}
			}
		}

		public ObjectSynchronizer() {
		}

		/// <summary>
		/// Only an outstanding JSON POST or image upload counts as busy; error, done and needed
		/// states are idle, so a new check may start from them.
		/// </summary>
		public bool IsIdle {
			get {
				lock (LockPoint) {
					return (status != Status.Synchronizing && status != Status.SynchronizingImages);
				}
			}
		}

		/// <summary>
		/// While a sync is running the status is left alone; otherwise it is overwritten, so an
		/// earlier error state is replaced by SynchronizingNeeded or Synchronized.
		/// </summary>
		public void CheckForNewSynchronizeObjects() {
			lock (LockPoint) {
				if (this.IsIdle) {
					if (NeedsSynchronization()) {
						status = Status.SynchronizingNeeded;
					} else {
						status = Status.Synchronized;
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty object when BlogUrl is null; SynchronizeToServer sends it as the "user"
		/// part of the sync POST.
		/// </summary>
		protected JObject GetSynchronizeUser() {
			lock (LockPoint) {
				string blogUrl = DevicePreferences.thePreferences.BlogUrl;
				JObject userObject = new JObject();
				if (blogUrl != null) {
					userObject["blog_url"] = blogUrl;
				}
				return userObject;
			}
		}

		// Synchronize check-ins from server to mobile
		public void SynchronizeCheckInsFromServer(Action<JsonHttpResponse> responseDelegate) {
			// When not logged in nothing is requested and responseDelegate is not called.
			lock (LockPoint) {
				if (Network.theNetwork.LoggedIn) {
					string url = "api/v1/utilities/check_ins?paginate=false";
					Network.theNetwork.HttpGet(url, null, (JsonHttpResponse response) => {
						if (response.success) {
							Console.WriteLine(response.responseObject.ToString());
							// Worked case: an entry whose "guid" is missing or blank keeps
							// Guid.Empty, skips the lookup, and is always saved as a new
							// LocalCheckIn.
							foreach (JObject checkIn in response.responseObject["check_ins"]) {
								Guid guid = Guid.Empty;
								if (checkIn["guid"] != null && checkIn["guid"].ToString().Trim().Length > 0) {
									guid = new Guid(checkIn["guid"].ToString());
								}
								LocalCheckIn existingCheckIn = null;
								if (guid != Guid.Empty) {
									existingCheckIn = LocalModelDBConnection.DBConnection.TryGetModelWithGuid<LocalCheckIn>(guid);
								}
								// Only inserts; a check-in already stored under the same guid is
								// left unchanged.
								if (existingCheckIn == null) {
									LocalCheckIn newCheckIn = new LocalCheckIn();
									newCheckIn.FromJSON(checkIn);
									newCheckIn.Save();
								}
							}
						}
						if (responseDelegate != null) {
							responseDelegate(response);
						}
					});
				}
			}
		}

		// Syncs records to server that haven't been synced
		public void SynchronizeToServer() {
			lock (LockPoint) {

				// Runs only from SynchronizingNeeded, so CheckForNewSynchronizeObjects must have
				// set that first; calls in any other state do nothing.
				if (status == Status.SynchronizingNeeded) {
					// Set before the login check, so a logged-out user sees Synchronizing and then
					// ErrorNotLoggedIn, two StatusChanged events.
					status = Status.Synchronizing;
					if (Network.theNetwork.LoggedIn) {
						JArray itemsToSynchronize = this.GetItemsToSynchronize();
						// Images are not part of the items array, so with only images pending the
						// JSON POST is skipped and image upload starts directly.
						if (itemsToSynchronize.Count > 0) {
							JObject syncData = new JObject();
							syncData["items"] = itemsToSynchronize;
							syncData["user"] = this.GetSynchronizeUser();
							// Send items to server
							Network.theNetwork.HttpPost("api/v1/utilities/synchronize", syncData, OnSynchronizeResponse);
						} else {
							if (SynchronizeNextImageToServer()) {
								status = Status.SynchronizingImages;
							} else {
								status = Status.Synchronized;
							}
						}
					} else {
						status = Status.ErrorNotLoggedIn;
					}
				}
			}
		}

		/// <summary>
		/// Includes images, unlike GetItemsToSynchronize, so pending images alone still lead to
		/// SynchronizingNeeded.
		/// </summary>
		public bool NeedsSynchronization() {
			lock (LockPoint) {
				if (LocalModelDBConnection.DBConnection.SynchronizeObjectsCount<LocalPlace>() > 0 ||
				    LocalModelDBConnection.DBConnection.SynchronizeObjectsCount<LocalCheckIn>() > 0 ||
				    LocalModelDBConnection.DBConnection.SynchronizeObjectsCount<LocalPlaceCorrection>() > 0 ||
				    LocalModelDBConnection.DBConnection.SynchronizeObjectsCount<LocalIssue>() > 0 ||
				    LocalModelDBConnection.DBConnection.SynchronizeObjectsCount<LocalImage>() > 0
				    ) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Example with an English culture: 2 places and one image of 1500 bytes give "Objects
		/// needing synchronization:\n\tPlaces: 2\n\tImages: 1 (1,500 bytes)\n"; categories with
		/// zero are omitted.
		/// </summary>
		public string GetSynchronizeToServerInfoString() {
			lock (LockPoint) {
				int numPlaces = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalPlace>().Count();
				int numCheckIns = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalCheckIn>().Count();
				int numCorrections = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalPlaceCorrection>().Count();
				int numIssues = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalIssue>().Count();
				var images = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalImage>();
				int numImages = images.Count();
				int numImageBytes = 0;
				foreach (LocalImage img in images) {
					numImageBytes += img.ImageSize;
				}
				int totalItems = numPlaces + numCheckIns + numCorrections + numImages + numIssues;
				string txt = "";
				if (totalItems > 0) {
					txt = "Objects needing synchronization:\n";
					if (numPlaces > 0) {
						txt += string.Format ("\tPlaces: {0}\n", numPlaces.ToString ("N0"));
					}
					if (numCheckIns > 0) {
						txt += string.Format ("\tCheck-Ins: {0}\n", numCheckIns.ToString ("N0"));
					}
					if (numCorrections > 0) {
						txt += string.Format ("\tCorrections: {0}\n", numCorrections.ToString ("N0"));
					}
					if (numIssues > 0) {
						txt += string.Format ("\tIssues: {0}\n", numIssues.ToString ("N0"));
					}
					if (numImages > 0) {
						txt += string.Format ("\tImages: {0} ({1} bytes)\n", numImages.ToString ("N0"), numImageBytes.ToString ("N0"));
					}
				} else {
					txt = "No objects require synchronization";
				}
				return txt;
			}
		}

		/// <summary>
		/// Builds the POST payload in the order places, check-ins, corrections, issues, each from
		/// its own ToSynchronizeObject.
		/// </summary>
		protected JArray GetItemsToSynchronize() {
			lock (LockPoint) {
				JArray objectsNeedingSynchronization = new JArray();

				var places = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalPlace> ();
				var checkIns = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalCheckIn>();
				var corrections = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalPlaceCorrection>();
				var issues = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalIssue>();

				foreach (LocalPlace localModel in places) {
					objectsNeedingSynchronization.Add (localModel.ToSynchronizeObject ());
				}

				foreach (LocalCheckIn localModel in checkIns) {
					objectsNeedingSynchronization.Add (localModel.ToSynchronizeObject ());
				}

				foreach (LocalPlaceCorrection localModel in corrections) {
					objectsNeedingSynchronization.Add (localModel.ToSynchronizeObject ());
				}

				foreach (LocalIssue localModel in issues) {
					objectsNeedingSynchronization.Add (localModel.ToSynchronizeObject ());
				}

				return objectsNeedingSynchronization;
			}
		}

		/// <summary>
		/// Callback of the sync POST, so status stays Synchronizing until it runs.
		/// </summary>
		protected void OnSynchronizeResponse(JsonHttpResponse jsonResponse) {
			lock (LockPoint) {
				if (jsonResponse.success) {
					JArray arr = jsonResponse.responseObject["items"] as JArray;
					if (arr != null) {
						foreach(JObject item in arr) {
							string type = (string)item["type"];
							// For each non-error result, "Local" is prefixed to object_type (e.g.
							// "Place" becomes LocalPlace) to find the model by guid, store its
							// server id and mark it synchronized.
							if (type != null && type == "insert_or_update_object") {
								if ((string)item["status"] != "error") {
									string modelType = String.Format("Local{0}", (string)item["object_type"]);
									Guid modelGuid = Guid.Parse((string)item["guid"]);
									int modelId = (int)item["model_id"];
									System.Type modelClass = StringUtil.ClassNameToType(modelType);
									LocalModel model = LocalModelDBConnection.DBConnection.GetModelWithGuidOfType(modelGuid, modelClass);
									model.ServerModelId = modelId;
									model.SynchronizedToServer = true;
									model.Save ();
								} else {
									if (item["error"] != null) {
										string error = (string)item["error"];
										Guid errorGuid = Guid.Empty;
										if (item["error_guid"] != null) {
											string guidStr = (string)item["error_guid"];
											// Only a 36-character string, the hyphenated form, is
											// parsed; anything else leaves errorGuid empty and
											// skips the place reset.
											if (guidStr.Length == 36) {
												errorGuid = Guid.Parse (guidStr);
											} 
										}
										switch (error) {
										case "error_place_not_found":
											// A missing server place resets the local place's
											// server id and marks it unsynchronized, so the next
											// check queues it again.
											if (errorGuid != Guid.Empty) {
												LocalPlace place = LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalPlace>(errorGuid);
												if (place != null) {
													place.ServerModelId = 0;
													place.SaveAsUnsynchronized();
												}
											}
											if (item["object_type"] != null && item["guid"] != null) {
												// Lowercased so "CheckIn", "PlaceCorrection" and
												// "Issue" in any casing match.
												string objType = ((string)item["object_type"]).ToLower();
												Guid guid = Guid.Parse((string)item["guid"]);
												if (guid != Guid.Empty) {
													if (objType == "checkin") {
														LocalCheckIn checkIn = LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalCheckIn>(guid);
														if (checkIn != null) {
															// The child is requeued with ServerPlaceId 0 only
															// when it refers to a local place by guid; one with
															// no local place guid is left as is.
															if (checkIn.LocalPlaceGuid != Guid.Empty) {
																checkIn.ServerPlaceId = 0;
																checkIn.SaveAsUnsynchronized();
															}
														}
													} else if (objType == "placecorrection") {
														LocalPlaceCorrection correction = LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalPlaceCorrection>(guid);
														if (correction != null) {
															if (correction.LocalPlaceGuid != Guid.Empty) {
																correction.ServerPlaceId = 0;
																correction.SaveAsUnsynchronized();
															}
														}
													} else if (objType == "issue") {
														LocalIssue issue = LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalIssue>(guid);
														if (issue != null) {
															if (issue.LocalPlaceGuid != Guid.Empty) {
																issue.ServerPlaceId = 0;
																issue.SaveAsUnsynchronized();
															}
														}
													}
												}
											}
											break;
										case "error_check_in_not_found":
											// A missing server check-in is handled like a missing
											// place: its server id is cleared and it is saved as
											// unsynchronized.
											if (errorGuid != Guid.Empty) {
												LocalCheckIn checkIn = LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalCheckIn>(errorGuid);
												if (checkIn != null) {
													checkIn.ServerModelId = 0;
													checkIn.SaveAsUnsynchronized();
												}
											}
											break;
										}
									}
								}
							} else {
								Console.WriteLine("Don't know how to handle response item of type: {0}", type);
							}
						}
					}
					// Reached after every item is processed, even when some reported errors;
					// requeued records wait for the next CheckForNewSynchronizeObjects.
					if (SynchronizeNextImageToServer()) {
						status = Status.SynchronizingImages;
					} else {
						status = Status.Synchronized;
					}
				} else {
					// A failed POST records the message and stops; no image upload is attempted.
					_lastErrorMessage = jsonResponse.ErrorMessage;
					status = Status.SynchronizingError;
				}
			}
		}

		/// <summary>
		/// Starts at most one upload: the first pending image that has a check-in guid. Pending
		/// images with an empty CheckInGuid met earlier in the scan are deleted. Returns true when
		/// an upload was started, and its callback continues the chain.
		/// </summary>
		protected bool SynchronizeNextImageToServer() {
			lock (LockPoint) {
				var synchronizeImages = LocalModelDBConnection.DBConnection.SynchronizeObjects<LocalImage>();
				bool found = false;
				foreach (LocalImage image in synchronizeImages) {
					if (image.CheckInGuid != Guid.Empty) {
						JObject data = image.ToSynchronizeObject();
						// Sent as a multipart post with the image JSON plus the full-size bytes in
						// an "image" field named image.jpg.
						Network.theNetwork.HttpPost("api/v1/utilities/synchronize_image", data, "image", image.GetFullSizeImageBytes(), "image.jpg", "image/jpeg", this.OnSynchronizeImageResponse);
						found = true;
						break;
					} else {
						// Delete this image - orphaned
						image.Delete();
					}
				}
				return found;
			}
		}

		/// <summary>
		/// A successful item saves the server id and starts the next upload; the chain ends in
		/// Synchronized when no pending image remains.
		/// </summary>
		protected void OnSynchronizeImageResponse(JsonHttpResponse jsonResponse) {
			lock (LockPoint) {
				if (jsonResponse.success) {
					JObject item = (JObject)jsonResponse.responseObject["item"];
					if ((string)item["status"] != "error") {
						Guid imageGuid = Guid.Parse((string)item["guid"]);
						int serverId = (int)item["model_id"];
						LocalImage createdImage = LocalModelDBConnection.DBConnection.GetModelWithGuid<LocalImage>(imageGuid);
						createdImage.ServerModelId = serverId;
						createdImage.SynchronizedToServer = true;
						createdImage.Save();
				
						if (SynchronizeNextImageToServer()) {
							status = Status.SynchronizingImages;
						} else {
							status = Status.Synchronized;
						}
					} else {
						// An item-level or HTTP error halts the chain in SynchronizingImagesError
						// and leaves the remaining images pending.
						_lastErrorMessage = "Image item synchronization error";
						status = Status.SynchronizingImagesError;
					}
				} else {
					_lastErrorMessage = jsonResponse.ErrorMessage;
					status = Status.SynchronizingImagesError;
				}
			}
		}

	}

}
