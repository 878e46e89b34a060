/*
 * Fetches the photo list as JSON over HTTPS and downloads photo image assets into the local asset
 * cache. Downloads are tracked per URL in a static list. A second request for an asset already in
 * flight adds its handlers to the running operation instead of starting another download. Each
 * operation is removed once its handlers have run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using UnityEngine;

using ValroRa.Toolkit;

using DALTETEC.Photobomb.Model;

namespace DALTETEC.Photobomb.Data
{
	public sealed class RemoteWebService : Remote
	{
		// ------------------------------------------------------------------------
		#region CLASSES
		// ------------------------------------------------------------------------

		private struct AssetDownloadOperation
		{
			public string DownloadURL;
			/// <summary>
			/// The handler lists are reference types, so copies of this struct share them; handlers
			/// added through a copy returned by Find reach the operation stored in the list.
			/// </summary>
			public List<Action> DownloadSuccessHandlers;
			public List<Action> DownloadFailureHandlers;

			public AssetDownloadOperation(string downloadURL) {
				DownloadURL = downloadURL;
				DownloadSuccessHandlers = new List<Action>();
				DownloadFailureHandlers = new List<Action>();
			}
		}

		#endregion

		// ------------------------------------------------------------------------
		#region CONSTANTS
		// ------------------------------------------------------------------------

		private static readonly string BaseURL = "assets.photos.example/photobomb/";
		private static readonly string PhotosEndpoint = "images.json";
		
		#endregion

		// ------------------------------------------------------------------------
		#region PRIVATE MEMBERS
		// ------------------------------------------------------------------------

		private static List<AssetDownloadOperation> _activeAssetDownloads = new List<AssetDownloadOperation>();

		#endregion
		
		// ------------------------------------------------------------------------
		#region METHODS
		// ------------------------------------------------------------------------

		public override void FetchPhotos(Action<List<Photo>> onSuccess, Action onFailure)
		{
			if (_verboseDebugOutput) {
				Debug.Log(string.Format("Fetching photos from {0}{1}.", BaseURL, PhotosEndpoint));
			}
			// For now we add a random timestamp value to each photo request url in order to force the
			// request to re-fetch the JSON content each time.
			string randomTimestampParam = string.Format("?random={0:0}", Time.realtimeSinceStartup * 1000);
			// For example, 12.3456 seconds since startup becomes ?random=12346, since the format
			// keeps no decimals.
			WebRequest.Get(URLProtocol.HTTPS, BaseURL + PhotosEndpoint + randomTimestampParam,
			                       delegate(WWW response) {
				string json = response.text;
				// Without a success handler the response is not parsed.
				if (onSuccess != null) {
					List<Photo> photos = JsonConvert.DeserializeObject<List<Photo>>(json);
					onSuccess(photos);
				}
			}, delegate(string error) {
				Debug.LogWarning("/photos request returned error: " + error);
				if (onFailure != null) {
					onFailure();
				}
			});
		}

		public override void DownloadPhotoAsset(Photo photo, Photo.ImageAsset asset,
		                                              Action onDownloaded, Action onDownloadFailed)
		{
			string rootPath = Local.CachedAssetsPath;
			string downloadURL = (asset == Photo.ImageAsset.BaseImage) ? photo.BaseImagePath : photo.MaskImagePath;
			string fileName = Path.GetFileName(downloadURL);
			// The cache file is named after the URL's file name alone, so two URLs ending in the
			// same file name share one cache entry.
			string cachedDownloadPath = Path.Combine(rootPath, fileName);

			// Some guards against potential anti-patterns in clients. If we are already downloading
			// the asset, we just append our event handlers to the handler lists for the download
			// operation.
			if (_activeAssetDownloads.Any(o => o.DownloadURL == downloadURL)) {
				AssetDownloadOperation downloadOperation = _activeAssetDownloads.Find(o => o.DownloadURL == downloadURL);
				// Delegate equality makes a repeat of the same handler a no-op; a null handler is
				// stored and later skipped.
				if (!downloadOperation.DownloadSuccessHandlers.Contains(onDownloaded)) {
					downloadOperation.DownloadSuccessHandlers.Add(onDownloaded);
				}
				if (!downloadOperation.DownloadFailureHandlers.Contains(onDownloadFailed)) {
					downloadOperation.DownloadFailureHandlers.Add(onDownloadFailed);
				}
			}
			// Else we check if we have already cached the asset. In that case we don't download it again.
			else if (File.Exists(cachedDownloadPath)) {
				if (onDownloaded != null) {
					onDownloaded();
				}
			}
			// Else we download it now and store it in our download cache.
			else {
				AssetDownloadOperation operation = new AssetDownloadOperation(downloadURL);
				operation.DownloadSuccessHandlers.Add(onDownloaded);
				operation.DownloadFailureHandlers.Add(onDownloadFailed);
				// The operation is registered before the request starts, so calls arriving
				// meanwhile join it.
				_activeAssetDownloads.Add(operation);

				// Strip protocol string. ValroRa.Toolkit.WebRequest.Download will add it back for us.
				downloadURL = downloadURL.Replace("https://", string.Empty);
				Debug.Log("Downloading " + downloadURL);

				WebRequest.Download(URLProtocol.HTTPS, downloadURL, cachedDownloadPath, delegate(WWW response) {
					Debug.Log("Downloaded " + Path.GetFileName(downloadURL) + " (" + response.bytesDownloaded + " bytes).");
					
					// Each joined caller's handler runs, then the lists are emptied and the entry
					// removed; Remove matches the struct by value, which succeeds because its
					// fields hold the same URL and list references.
					foreach (Action successHandler in operation.DownloadSuccessHandlers) {
						if (successHandler != null) {
							successHandler();
						}
					}
					operation.DownloadSuccessHandlers.Clear();
					operation.DownloadFailureHandlers.Clear();
					_activeAssetDownloads.Remove(operation);
				}, delegate(string errorMessage) {
					// The failure path mirrors success: each failure handler runs and the
					// operation is dropped, so a later call starts a fresh download.
					if (_verboseDebugOutput) {
						Debug.LogWarning("Photo asset download http://" + downloadURL + " failed (" + errorMessage + ").");
					}
					foreach (Action failureHandler in operation.DownloadFailureHandlers) {
						if (failureHandler != null) {
							failureHandler();
						}
					}
					operation.DownloadSuccessHandlers.Clear();
					operation.DownloadFailureHandlers.Clear();
					_activeAssetDownloads.Remove(operation);
				});
			}
		}

		#endregion
	}
}
