/*
 * Covers how photo rows and their images reach local storage. The sources are the built-in
 * fixture, the local Server with inserts, updates and deletions across relaunches, and an
 * unreachable remote. The last two tests check the asset layer directly: one download per asset
 * however many callers ask, and a memory cache in front of the disk cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Data;
using DALTETEC.Photobomb.Model;
using DALTETEC.Photobomb.UI;
using UnityEngine;
using Xunit;

public class SyncTests : Harness
{
    [Fact]
    public void FixtureStartStoresEachPhotoAndBothItsImages()
    {
        Start();
        RunUntil(() => CachedAssets().Length == 6);

        var photos = LocalPhotos().OrderBy(p => p.ID).ToList();
        // Sorting by ID fixes the order, so photos[1] is dam-1932 and photos[2] vrijthof-1958.
        Assert.Equal(new[] { "bevrijding-1945", "dam-1932", "vrijthof-1958" }, photos.Select(p => p.ID));
        Assert.True(photos[1].IsBlackAndWhite && photos[1].IsLandscape);
        Assert.False(photos[2].IsBlackAndWhite || photos[2].IsLandscape);
        Assert.Equal("2-9-1958", photos[2].Date);
        // Each photo stores a base and a mask image, giving the six cached files.
        Assert.Contains("dam-1932-mask.png", CachedAssets());
    }

    [Fact]
    public void WebServiceSyncInsertsThenUpdatesAndDeletesRows()
    {
        using (var server = new Server())
        {
            Start(Remote.Source.WebService);
            RunUntil(() => CachedAssets().Length == 6);
            Assert.Equal(3, LocalPhotos().Count);

            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "fixtures", "photos.json"));
            var changed = Newtonsoft.Json.JsonConvert.DeserializeObject<Photo[]>(json).Where(p => p.ID != "dam-1932").ToArray();
            // changed[0] must be the vrijthof entry, as asserted below; dam-1932 is left out so
            // the next sync finds it missing remotely.
            changed[0].Description = "Kermis op 't Vrijthof";
            lock (server.Files) server.Files["/photobomb/images.json"] = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(changed));

            Start(Remote.Source.WebService);
            // The relaunch deletes the local row the remote no longer lists and updates the
            // changed description in place.
            RunUntil(() => Log.Contains("Deleted zombie photo (id = dam-1932)."));
            var photos = LocalPhotos();
            Assert.Equal(new[] { "bevrijding-1945", "vrijthof-1958" }, photos.Select(p => p.ID).OrderBy(id => id));
            Assert.Equal("Kermis op 't Vrijthof", photos.Single(p => p.ID == "vrijthof-1958").Description);
        }
    }

    [Fact]
    public void OfflineTheCachedPhotosStillReachTheGallery()
    {
        Start();
        RunUntil(() => CachedAssets().Length == 6);
        SkipTutorial();

        // The origin is the harness's unreachable one, so the request fails and the gallery is
        // filled from rows stored by the fixture launch.
        Start(Remote.Source.WebService);
        var gallery = (PhotoGalleryScreen)Top;
        RunUntil(() => Log.Any(m => m.StartsWith("/photos request returned error")));
        Assert.Equal(3, gallery.ButtonContainer.childCount);
    }

    [Fact]
    public void NoRowsAndNoRemoteTellTheGalleryThereAreNoPhotos()
    {
        SkipTutorial();
        Start(Remote.Source.WebService);
        var gallery = (PhotoGalleryScreen)Top;
        RunUntil(() => gallery.MessageText.gameObject.activeSelf);
        Assert.StartsWith("Er zijn nog geen foto's", gallery.MessageText.text);
        Assert.Equal(0, gallery.ButtonContainer.childCount);
    }

    [Fact]
    public void RequestsForOneAssetShareOneDownloadEvenWithoutACallbackAndALaterOneUsesTheCache()
    {
        using (var server = new Server())
        {
            // An empty photo list keeps the startup sync from downloading anything itself, so the
            // request count below comes only from these calls.
            lock (server.Files) server.Files["/photobomb/images.json"] = Encoding.UTF8.GetBytes("[]");
            Start(Remote.Source.WebService);
            var photo = new Photo { BaseImagePath = "https://assets.photos.example/photobomb/images/dam-1932.png" };
            var downloaded = 0;

            // The first of three overlapping requests passes no callback, yet it must still start
            // the single download the later two wait on.
            Remote.Instance.DownloadPhotoAsset(photo, Photo.ImageAsset.BaseImage, null);
            Remote.Instance.DownloadPhotoAsset(photo, Photo.ImageAsset.BaseImage, () => downloaded++);
            Remote.Instance.DownloadPhotoAsset(photo, Photo.ImageAsset.BaseImage, () => downloaded++);
            RunUntil(() => downloaded == 2);
            // The asset is now cached, so this callback runs at once without a frame, making
            // downloaded 3.
            Remote.Instance.DownloadPhotoAsset(photo, Photo.ImageAsset.BaseImage, () => downloaded++);

            Assert.Equal(3, downloaded);
            Assert.Equal(1, server.RequestsFor("/photobomb/images/dam-1932.png"));
            // The cached file is named after the last segment of the URL.
            Assert.Equal(new[] { "dam-1932.png" }, CachedAssets());
        }
    }

    [Fact]
    public void LocalPhotoAssetLoadsFromDiskOnceThenFromMemory()
    {
        Start();
        var photo = new Photo { BaseImagePath = "https://assets.photos.example/photobomb/images/test.png", MaskImagePath = "missing.png" };
        File.WriteAllBytes(Path.Combine(Local.CachedAssetsPath, "test.png"), new Texture2D(30, 20).EncodeToPNG());

        Texture2D first = null, second = null;
        Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.BaseImage, t => first = t);
        RunUntil(() => first != null);
        Assert.Equal(30, first.width);

        File.Delete(Path.Combine(Local.CachedAssetsPath, "test.png"));
        Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.BaseImage, t => second = t);
        // No frame ran and the file is gone, so the same instance can only come from memory.
        Assert.Same(first, second);

        var failed = false;
        Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.MaskImage, t => Assert.Fail("Loaded a missing file."), () => failed = true);
        // The failure callback runs synchronously for a file that is not on disk.
        Assert.True(failed);
    }
}
