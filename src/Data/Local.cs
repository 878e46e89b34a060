/*
 * Keeps the app's local state: a SQLite table of photo records, the asset cache and temp
 * directories under the persistent data path, and boolean flags in PlayerPrefs. Initialize must
 * run before any photo call, since every query goes through the database it opens. FetchPhotos
 * first answers from the local table. It then merges the remote photo list into that table,
 * deleting rows the remote no longer lists, and answers again with the re-read table. The remote
 * list comes through Remote.Instance, so Remote must be initialized too.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using ValroRa.Data;

using System.Linq;
using DALTETEC.Photobomb.Model;

namespace DALTETEC.Photobomb.Data
{
	public static class Local
	{
		// ------------------------------------------------------------------------
		#region Private members
		// ------------------------------------------------------------------------

		private static SQLiteDatabase _localDatabase = null;

		private static readonly string TemplateDatabasePath = "database/local.db";
		/// <summary>
		/// Appended to persistentDataPath by plain concatenation in Clear, so the leading slash is
		/// the separator; Path.Combine would drop the first part because this path is rooted.
		/// </summary>
		private static readonly string DatabasePath = "/local.db";

		private static bool _verboseDebugOutput = false;

		#endregion

		// ------------------------------------------------------------------------
		#region Paths
		// ------------------------------------------------------------------------

		public static string CachedAssetsPath {
			get {
				return Path.Combine(Application.persistentDataPath, "assets");
			}
		}

		public static string TemporaryPath {
			get {
				return Path.Combine(Application.persistentDataPath, "temp");
			}
		}

		#endregion
		
		// ------------------------------------------------------------------------
		#region Initialization
		// ------------------------------------------------------------------------
		
		public static void Initialize(bool verboseDebugOutput = false)
		{
			_verboseDebugOutput = verboseDebugOutput;
			_localDatabase = new SQLiteDatabase(DatabasePath, TemplateDatabasePath, _verboseDebugOutput);

			// Ensures the asset cache and temp directories exist so later file writes into them
			// have a place to go.
			CheckLocalStorageDirectories();
		}

		/// <summary>
		/// Deletes the database file, the asset cache directory and every PlayerPrefs key, which
		/// resets all Flags; the temp directory is left in place. AppController calls this before
		/// Initialize.
		/// </summary>
		public static void Clear()
		{
			Debug.LogWarning("Clearing all local state.");

			string localDatabasePath = Application.persistentDataPath + DatabasePath;
			if (File.Exists(localDatabasePath)) {
				File.Delete(localDatabasePath);
			}

			if (Directory.Exists(CachedAssetsPath)) {
				Directory.Delete(CachedAssetsPath, true);
			}

			PlayerPrefs.DeleteAll();
		}

		/// <summary>
		/// Requires Initialize to have created the database first.
		/// </summary>
		public static void Dispose()
		{
			_localDatabase.Dispose();
		}

		#endregion

		// ------------------------------------------------------------------------
		#region Photos
		// ------------------------------------------------------------------------

		public static void FetchPhotos(Action<List<Photo>> onSuccess, Action<List<Photo>> onUpdate, Action onFailure)
		{
			// Callers get the cached rows first, possibly an empty list, and onUpdate gets the
			// merged rows later.
			FetchLocalPhotos((photos) => {
				onSuccess.Invoke(photos);

				// onFailure reaches the merge only when the cache was empty, so with cached photos
				// on hand a remote failure is not reported.
				if (photos.Count > 0) {
					MergeRemotePhotos(onUpdate);
				}
				else {
					MergeRemotePhotos(onUpdate, onFailure);
				}
			}, onFailure);
		}

		public static void FetchLocalPhotos(Action<List<Photo>> onSuccess, Action onFailure)
		{
			if (_verboseDebugOutput) {
				Debug.Log("Fetching photos from local DB.");
			}
			_localDatabase.ExecuteDBQuery<Photo>("SELECT * FROM photos", (photos) => {
				if (_verboseDebugOutput) {
					Debug.Log("Found " + photos.Count + " photos in local cache.");
				}
				onSuccess.Invoke(photos);
			}, onFailure);
		}

		private static void MergeRemotePhotos(Action<List<Photo>> onSuccess, Action onFailure = null)
		{
			if (_verboseDebugOutput) {
				Debug.Log("Pulling photos from remote.");
			}
			Remote.Instance.FetchPhotos((remotePhotos) => {
				if (_verboseDebugOutput) {
					Debug.Log(string.Format("Received {0} photos from remote.", remotePhotos.Count));
				}

				// Notes: 
				// 1) We always look at every photo and overwrite its local record. If something has changed
				// on the remote end we want to make sure it gets updated.
				// 2) We don't update or expire locally stored photo assets. If a photo on the remote end
				// gets updated, we'll still use our locally cached version of the old file.

				foreach (Photo remotePhoto in remotePhotos) {
					// Each remote photo is looked up by id; zero matches means insert, otherwise
					// every column is overwritten with the remote values. Booleans are stored as 1
					// or 0.
					string scalarQuery = string.Format("SELECT COUNT(photos.id) FROM photos WHERE photos.id='{0}'", EscapeSql(remotePhoto.ID));
					Int32 count = _localDatabase.ExecuteDBScalar(scalarQuery);

					if (count == 0) {
						string insertCommand = string.Format("INSERT INTO photos (id, description, date, isBlackAndWhite, isLandscape, baseImagePath, maskImagePath) VALUES ('{0}', '{1}', '{2}', {3}, {4}, '{5}', '{6}')", 
						                                     EscapeSql(remotePhoto.ID), EscapeSql(remotePhoto.Description), EscapeSql(remotePhoto.Date), remotePhoto.IsBlackAndWhite ? 1 : 0, remotePhoto.IsLandscape ? 1 : 0, EscapeSql(remotePhoto.BaseImagePath), EscapeSql(remotePhoto.MaskImagePath));
						Int32 rowsAffected = _localDatabase.ExecuteDBCommand(insertCommand);

						// A zero row count is only logged; the merge carries on with the next
						// photo.
						if (rowsAffected == 0) {
							Debug.LogWarning("Failed to insert photo row.");
						}
					}
					else {
						string updateCommand = string.Format("UPDATE photos SET description='{0}', date='{1}', isBlackAndWhite={2}, baseImagePath='{3}', maskImagePath='{4}', isLandscape={5} WHERE id='{6}'",
						                                     EscapeSql(remotePhoto.Description), EscapeSql(remotePhoto.Date), remotePhoto.IsBlackAndWhite ? 1 : 0, EscapeSql(remotePhoto.BaseImagePath), EscapeSql(remotePhoto.MaskImagePath), remotePhoto.IsLandscape ? 1 : 0, EscapeSql(remotePhoto.ID));
						Int32 rowsAffected = _localDatabase.ExecuteDBCommand(updateCommand);

						if (rowsAffected == 0) {
							Debug.LogWarning("Failed to update photo row.");
						}
					}
				}

				// Last but not least, find and delete "zombie" photos that exist locally but no longer on
				// the remote end.
				List<string> remotePhotoIDs = remotePhotos.Select(p => p.ID).ToList();
				// Any local id missing from the remote list is deleted; if the remote returns an
				// empty list, every local row is removed.
				_localDatabase.ExecuteDBQuery<Photo>("SELECT id FROM photos", delegate(List<Photo> localPhotos) {
					List<string> zombiePhotoIDs = localPhotos.Select(p => p.ID).Where(id => !remotePhotoIDs.Contains(id)).ToList();
					
					if (zombiePhotoIDs.Count > 0) {
						Debug.LogWarning("Found " + zombiePhotoIDs.Count + " zombie photos in local storage, deleting.");
						
						foreach (string zombiePhotoID in zombiePhotoIDs) {
							string deleteCommand = string.Format("DELETE FROM photos WHERE id='{0}'", EscapeSql(zombiePhotoID));
							int rowsAffected = _localDatabase.ExecuteDBCommand(deleteCommand);
							if (rowsAffected >= 1) {
								Debug.Log("Deleted zombie photo (id = " + zombiePhotoID + ").");
							}
							else {
								Debug.LogWarning("Failed to delete local zombie photo (id = " + zombiePhotoID + ").");
							}
						}			
					}
				}, onFailure);

				// Re-reads the table so onSuccess receives rows as stored locally rather than the
				// raw remote list.
				FetchLocalPhotos(onSuccess, onFailure);
			}, onFailure);
		}

		/// <summary>
		/// Doubles single quotes so a value fits inside a quoted SQL literal, as in it's becoming
		/// it''s. A null value stays null, which string.Format writes as empty, giving ''.
		/// </summary>
		private static string EscapeSql(object value)
		{
			return value == null ? null : value.ToString().Replace("'", "''");
		}

		#endregion

		// ------------------------------------------------------------------------
		#region Local storage
		// ------------------------------------------------------------------------

		private static void CheckLocalStorageDirectories()
		{
			// Creates a missing directory; failures are logged with the exception and not
			// rethrown, so initialization continues.
			var ensureDirectory = new Action<string>(delegate(string path) {
				if (!Directory.Exists(path)) {
					try {
						Directory.CreateDirectory(path);
						if (_verboseDebugOutput) {
							Debug.Log(string.Format("Created local directory {0}.", path));
						}
					}
					catch (Exception e) {
						Debug.LogError(string.Format("Couldn't create local directory {0}.", path));
						Debug.LogException(e);
					}
				}
			});
			ensureDirectory(CachedAssetsPath);
			ensureDirectory(TemporaryPath);
		}

		#endregion

		// ------------------------------------------------------------------------
		#region Flags
		// ------------------------------------------------------------------------

		public static class Flags
		{
			/// <summary>
			/// Each flag is one PlayerPrefs integer, 1 for true and 0 for false.
			/// </summary>
			private static readonly string UserCompletedTutorialKey = "UserCompletedTutorial";
			private static readonly string UserWasAskedForCameraPermissionKey = "UserWasAskedForCameraPermission";
			private static readonly string UserWasAskedForPhotoStoragePermissionKey = "UserWasAskedForPhotoStoragePermission";

			public static bool UserCompletedTutorial {
				get {
					return GetValue(UserCompletedTutorialKey);
				}
				set {
					SetValue(UserCompletedTutorialKey, value);
				}
			}

			public static bool UserWasAskedForCameraPermission {
				get {
					return GetValue(UserWasAskedForCameraPermissionKey);
				}
				set {
					SetValue(UserWasAskedForCameraPermissionKey, value);
				}
			}

			public static bool UserWasAskedForPhotoStoragePermission {
				get {
					return GetValue(UserWasAskedForPhotoStoragePermissionKey);
				}
				set {
					SetValue(UserWasAskedForPhotoStoragePermissionKey, value);
				}
			}

			/// <summary>
			/// A flag is true only when its key exists and holds 1; a missing key or any other
			/// stored value reads as false.
			/// </summary>
			private static bool GetValue(string key)
			{
				return PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) == 1;
			}

			private static void SetValue(string key, bool value)
			{
				PlayerPrefs.SetInt(key, value ? 1 : 0);
			}
		}

		#endregion
	}
}
