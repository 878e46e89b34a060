/*
 * Holds app-wide photo state in static members: the fetched photo list, the chosen active photo,
 * and a texture cache keyed by file name. FetchPhotos gets the list through Local, then
 * FetchPhotoAssets checks that each photo's base and mask files exist in the cache folder,
 * downloading missing ones through Remote and telling Delegate once a photo has both.
 * GetLocalPhotoAsset serves textures from the cache or loads them from disk in a coroutine,
 * filling the cache as it goes. Initialize hooks memory warnings so that ClearLocalPhotoAssetCache
 * can free cached textures other than the active photo's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValroRa.Mobile;
using ValroRa.Toolkit;
using ValroRa.UI;
using DALTETEC.Photobomb.Data;
using DALTETEC.Photobomb.Model;
using UnityEngine;
using System.Collections;

namespace DALTETEC.Photobomb.Controller
{
    public static class Session
    {
        public static List<Photo> Photos { get; private set; }
        /// <summary>
        /// Receives availability and no-photos notifications; every call site checks it for null,
        /// so leaving it unset just drops them.
        /// </summary>
        public static IPhotoAvailabilityDelegate Delegate;

        public static RenderCamera RenderCamera
        {
            get
            {
                // Found once by a scene search and kept; Unity's null comparison is true for a
                // destroyed object, so a destroyed camera is looked up again on the next read.
                if (_renderCamera == null)
                {
                    _renderCamera = MonoBehaviour.FindObjectOfType<RenderCamera>();
                }

                return _renderCamera;
            }
        }

        public static bool VerboseDebugOutput = false;
        /// <summary>
        /// When false, HandleMemoryWarning ignores the warning and the cache is kept.
        /// </summary>
        public static bool AllowMemoryWarningToClearCache = true;
        private static RenderCamera _renderCamera;

        public static Photo ActivePhoto { get; private set; }
        /// <summary>
        /// Keyed by file name only, not full path, so two photos whose image paths end in the same
        /// name share one entry.
        /// </summary>
        public static Dictionary<string, Texture2D> LocalPhotoAssetCache { get; private set; }

        /// <summary>
        /// Call once: each call subscribes HandleMemoryWarning again, and it then runs once per
        /// subscription on every warning.
        /// </summary>
        public static void Initialize(bool verboseDebugOutput)
        {
            VerboseDebugOutput = verboseDebugOutput;

            NativeBridge.OnMemoryWarning += HandleMemoryWarning;
        }

        public static void HandleMemoryWarning()
        {
            if (AllowMemoryWarningToClearCache)
            {
                Debug.LogWarning("Session received low memory warning, clearing asset cache.");
                ClearLocalPhotoAssetCache();
            }
        }

        /// <summary>
        /// Presents a new view of type T and then dismisses sender, both without animation; with no
        /// sender nothing is dismissed. The new view is returned so the caller can set it up.
        /// </summary>
        public static T TransitionToScreen<T>(UIView sender = null) where T : UIView
        {
            var screen = UIController.InstantiateView<T>();

            UIController.PresentView(screen, UIViewPresentationStyle.Immediate);

            if (sender != null)
            {
                UIController.DismissView(sender, UIViewPresentationStyle.Immediate);
            }

            return screen;
        }

        /// <summary>
        /// Photos must already be set by FetchPhotos; an unknown ID leaves the previous ActivePhoto
        /// in place and only logs a warning.
        /// </summary>
        public static void SetActivePhoto(string photoID)
        {
            var photo = Photos.FirstOrDefault(p => p.ID == photoID);

            if (photo == null)
            {
                Debug.LogWarning("Failed to set active photo with ID.");
                return;
            }

            ActivePhoto = photo;
        }

        public static void FetchPhotos()
        {
            // The first two callbacks do the same work, storing the list and starting asset
            // checks; only onFailure reports to Delegate.
            Local.FetchPhotos(
                (photos) =>
                {
                    Photos = photos;
                    FetchPhotoAssets();
                },

                // If we fail (maybe due to no internet), we use the cached product data that's already populated
                (photos) =>
                {
                    Photos = photos;
                    FetchPhotoAssets();
                },

                onFailure: () =>
                {
                    if (Delegate != null)
                    {
                        Delegate.OnNoPhotosFound();
                    }
                }
            );
        }

        /// <summary>
        /// A photo with both files already in the cache folder is reported at once; otherwise each
        /// missing file is downloaded. A download's success callback reports the photo only if the
        /// other file is on disk by then, so when both were missing the report normally comes from
        /// whichever download finishes second.
        /// </summary>
        public static void FetchPhotoAssets()
        {
            foreach (var photo in Photos)
            {
                // Copy captured by the download callbacks below.
                var currentPhoto = photo;

                // Only the file name of each path is kept, so a path ending in "img/a.jpg" is
                // looked for as "a.jpg" in the cache folder.
                var baseImageFilename = Path.Combine(Local.CachedAssetsPath, Path.GetFileName(photo.BaseImagePath));
                var maskImageFilename = Path.Combine(Local.CachedAssetsPath, Path.GetFileName(photo.MaskImagePath));

                if (File.Exists(baseImageFilename) && File.Exists(maskImageFilename))
                {
                    if (Delegate != null)
                    {
                        Delegate.OnPhotoAvailable(photo);
                    }
                }
                else
                {
                    if (!File.Exists(baseImageFilename))
                    {
                        Remote.Instance.DownloadPhotoAsset(currentPhoto, Photo.ImageAsset.BaseImage, onSuccess: () =>
                        {
                            if (File.Exists(maskImageFilename))
                            {
                                if (Delegate != null)
                                {
                                    Delegate.OnPhotoAvailable(currentPhoto);
                                }
                            }
                        });
                    }

                    if (!File.Exists(maskImageFilename))
                    {
                        Remote.Instance.DownloadPhotoAsset(photo, Photo.ImageAsset.MaskImage, onSuccess: () =>
                        {
                            if (File.Exists(baseImageFilename))
                            {
                                if (Delegate != null)
                                {
                                    Delegate.OnPhotoAvailable(currentPhoto);
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Destroys and removes every cached texture whose key is not the file name of
        /// ActivePhoto's base or mask image, then forces a garbage collection; does nothing if
        /// nothing was ever loaded.
        /// </summary>
        public static void ClearLocalPhotoAssetCache()
        {
            if (LocalPhotoAssetCache == null)
            {
                return;
            }

            var activePhotoBaseImageFilename = string.Empty;
            var activePhotoMaskImageFilename = string.Empty;

            if (ActivePhoto != null)
            {
                activePhotoBaseImageFilename = Path.GetFileName(ActivePhoto.BaseImagePath);
                activePhotoMaskImageFilename = Path.GetFileName(ActivePhoto.MaskImagePath);
            }

            // Copied into a new dictionary first, because removing entries from
            // LocalPhotoAssetCache while enumerating it directly would throw.
            var dictionaryToClear = LocalPhotoAssetCache.Where(kvp => kvp.Key != activePhotoBaseImageFilename && kvp.Key != activePhotoMaskImageFilename)
                .ToDictionary(i => i.Key, i => i.Value);
            Debug.Log(string.Format("Clearing {0} of {1} cached photo assets.", dictionaryToClear.Count, LocalPhotoAssetCache.Count));

            foreach (var kvp in dictionaryToClear)
            {
                // Destroy frees the texture's native memory, which removing the dictionary entry
                // alone would not.
                MonoBehaviour.Destroy(kvp.Value);
                LocalPhotoAssetCache.Remove(kvp.Key);
            }

            System.GC.Collect();
        }

        /// <summary>
        /// A cache hit calls onLoaded synchronously; a miss with the file on disk loads it in a
        /// coroutine, caches it and calls onLoaded later; a missing file calls onFailed at once.
        /// Without onLoaded even a cached file goes down the load path, so the call then only fills
        /// the cache.
        /// </summary>
        public static void GetLocalPhotoAsset(Photo photo, Photo.ImageAsset asset, Action<Texture2D> onLoaded = null, Action onFailed = null)
        {
            if (LocalPhotoAssetCache == null)
            {
                LocalPhotoAssetCache = new Dictionary<string, Texture2D>();
            }

            var imagePath = asset == Photo.ImageAsset.BaseImage ? photo.BaseImagePath : photo.MaskImagePath;
            var filename = Path.GetFileName(imagePath);
            var filePath = Path.Combine(Local.CachedAssetsPath, filename);

            if (onLoaded != null && LocalPhotoAssetCache.ContainsKey(filename))
            {
                if (VerboseDebugOutput)
                {
                    Debug.Log("Photo retrieved from cache (" + filename + ")");
                }

                onLoaded(LocalPhotoAssetCache[filename]);
            }
            else
            {
                if (VerboseDebugOutput)
                {
                    Debug.LogWarning("Photo not in cache, loading from disk (" + filename + ")");
                }

                if (File.Exists(filePath))
                {
                    CoroutineWorker.Run(LoadLocalPhotoAsset(photo, asset, (texture) =>
                    {
                        // Another request for the same file may have finished first; the later
                        // texture is still handed to its caller but not cached.
                        if (!LocalPhotoAssetCache.ContainsKey(filename))
                        {
                            LocalPhotoAssetCache.Add(filename, texture);
                        }

                        if (onLoaded != null)
                        {
                            onLoaded(texture);
                        }

                    }, onFailed));
                }
                else
                {
                    if (VerboseDebugOutput)
                    {
                        Debug.LogError("Failed to load photo from disk (" + filename + ")");
                    }

                    if (onFailed != null)
                    {
                        onFailed();
                    }
                }
            }
        }

        private static IEnumerator LoadLocalPhotoAsset(Photo photo, Photo.ImageAsset asset, Action<Texture2D> onLoaded, Action onError)
        {
            var waitForEndOfFrame = new WaitForEndOfFrame();

            var imagePath = asset == Photo.ImageAsset.BaseImage ? photo.BaseImagePath : photo.MaskImagePath;
            var absoluteFilePath = "file://" + Path.Combine(Local.CachedAssetsPath, Path.GetFileName(imagePath));

            WWW request = new WWW(absoluteFilePath);

            while (!request.isDone)
            {
                yield return waitForEndOfFrame;
            }

            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogWarning(request.error);
                if (onError != null)
                    onError();
            }
            else
            {
                yield return null;

                if (onLoaded != null)
                {
                    onLoaded(request.texture);
                }
            }
        }
    }
}
