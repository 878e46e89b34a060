using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ValroRa.Toolkit;

using Newtonsoft.Json;

using DALTETEC.Photobomb.Model;

namespace DALTETEC.Photobomb.Data
{
    /// <summary>
    /// Serves photos and assets from bundled resources instead of the network.
    /// </summary>
    public sealed class RemoteFixture : Remote
    {
		// ------------------------------------------------------------------------
		#region Methods
		// ------------------------------------------------------------------------

		public override void FetchPhotos(Action<List<Photo>> onSuccess, Action onFailure)
		{
			// Adds a random delay before loading, so callers always get their results
			// asynchronously, as with the web service. onFailure is never called here.
			CoroutineWorker.Run(SimulateNetworkLatency(0.1f, 0.2f, () => {
				TextAsset textAsset = Resources.Load("fixtures/photos") as TextAsset;
				string json = textAsset.text;
				List<Photo> photos = JsonConvert.DeserializeObject<List<Photo>>(json);
				onSuccess(photos);
			}));
		}

		public override void DownloadPhotoAsset(Photo photo, Photo.ImageAsset asset,
		                                        Action onDownloaded, Action onDownloadFailed)
		{
			// This is a bit inefficient and hacky, but we don't store anything in resources that is
			// the right source to load at runtime. What we record as the stored resource of a photo
			// is actually copied to the local asset cache whenever that resource is fetched for the 
			// first time.

			string cacheRootPath = Local.CachedAssetsPath;
			// Only the file name of the stored path is used, both to find the resource under
			// fixtures/assets and to name the cache file. Paths sharing a file name therefore
			// share one cache file.
			string url = (asset == Photo.ImageAsset.BaseImage) ? photo.BaseImagePath : photo.MaskImagePath;
			string resourceFilename = Path.GetFileName(url);
			string cacheFilePath = Path.Combine(cacheRootPath, resourceFilename);

			try {
				// The resource is copied only on first use; after that the cached file is served.
				if (!File.Exists(cacheFilePath)) {
					TextAsset resource = Resources.Load("fixtures/assets/" + resourceFilename) as TextAsset;
					FileStream cacheWriteStream = new FileStream(cacheFilePath, FileMode.Create, FileAccess.Write);
					cacheWriteStream.Write(resource.bytes, 0, resource.bytes.Length);
					cacheWriteStream.Close();
					
					if (_verboseDebugOutput) {
						Debug.Log("Copied photo asset " + resourceFilename + " from fixture resources to disk.");
					}
				}

				if (onDownloaded != null) {
					onDownloaded();
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
				if (onDownloadFailed != null) {
					onDownloadFailed();
				}
			}
		}

		private IEnumerator SimulateNetworkLatency(float baseLatency, float variableLatency, Action onComplete)
		{
			// Random.value lies in [0, 1], so the delay falls between base and base + variable
			// seconds, here 0.1 to 0.3 s.
			float latency = baseLatency + (UnityEngine.Random.value * variableLatency);
			yield return new WaitForSeconds(latency);
			onComplete();
		}

		#endregion
    }
}
