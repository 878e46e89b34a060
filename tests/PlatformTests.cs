/*
 * Covers behaviour that depends on the platform or sits outside the screen flow. That means native
 * replies routed by callback ID, the memory-warning event trimming the texture cache, the render
 * camera's square thumbnail crop, the R and T keys of the render test component, and the loading
 * screen's animation. The Android test sets Application.platform and reinitialises NativePlatform,
 * then switches back so the instance is the desktop one again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Model;
using DALTETEC.Photobomb.Native;
using DALTETEC.Photobomb.UI;
using UnityEngine;
using ValroRa.Mobile;
using ValroRa.UI;
using Xunit;

public class PlatformTests : Harness
{
    [Fact]
    public void NativeRepliesReachTheHandlersOfTheirCallbackIDOnce()
    {
        Application.platform = RuntimePlatform.Android;
        NativePlatform.Initialize();
        Assert.IsType<NativeAndroid>(NativePlatform.Instance);

        string firstID = null;
        var calls = new List<string>();
        NativeBridge.RegisterCallback(r => calls.Add("first saved"), r => calls.Add("first failed"), id => firstID = id);
        NativePlatform.Instance.SaveImageToSystemPhotoGallery("composition.png", r => calls.Add("saved " + r["path"]), r => calls.Add("save failed"));
        // The test relies on callback IDs being numbered in sequence, so the save call gets the ID
        // after the one just registered; e.g. a first ID of "7" makes the save "8".
        var saveID = (int.Parse(firstID) + 1).ToString();

        NativeBridge.Receive("{\"callbackID\": \"" + saveID + "\", \"success\": true, \"result\": {\"path\": \"DCIM/1.png\"}}");
        // This second reply to the same ID is expected to reach no handler, as the first reply
        // already consumed it.
        NativeBridge.Receive("{\"callbackID\": \"" + saveID + "\", \"success\": false}");
        // A failed reply reaches only its ID's failure handler, adding "first failed".
        NativeBridge.Receive("{\"callbackID\": \"" + firstID + "\", \"success\": false}");
        Assert.Equal(new[] { "saved DCIM/1.png", "first failed" }, calls);

        Application.platform = RuntimePlatform.LinuxPlayer;
        NativePlatform.Initialize();
        Assert.IsType<NativeDesktop>(NativePlatform.Instance);
    }

    [Fact]
    public void MemoryWarningDropsTheCachedTexturesButTheActivePhotos()
    {
        SkipTutorial();
        Start();
        RunUntil(() => CachedAssets().Length == 6);
        foreach (var photo in Session.Photos)
        {
            Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.BaseImage);
            Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.MaskImage);
        }
        // Three photos with a base and a mask image each give six cache entries.
        RunUntil(() => Session.LocalPhotoAssetCache.Count == 6);
        Session.SetActivePhoto("vrijthof-1958");

        NativeBridge.Receive("{\"event\": \"memoryWarning\"}");
        // Only the active photo's two textures are expected to survive the warning, keyed by file
        // name.
        Assert.Equal(new[] { "vrijthof-1958-mask.png", "vrijthof-1958.png" }, Session.LocalPhotoAssetCache.Keys.OrderBy(k => k));
    }

    [Fact]
    public void RenderThumbnailIsASquareOfTheSizeAskedWithTheImagesCentreCrop()
    {
        Start();
        var thumbnail = Session.RenderCamera.RenderThumbnail(new Texture2D(200, 100), 64);
        Assert.Equal((64, 64), (thumbnail.width, thumbnail.height));
        Assert.True(Session.RenderCamera.camera.targetTexture == null, "The render texture is kept.");

        var cameraTransform = Session.RenderCamera.transform;
        var quad = Enumerable.Range(0, cameraTransform.childCount).Select(cameraTransform.GetChild).Single(t => t.gameObject.name == "thumbnail");
        // For a 200 × 100 image the centre square is the middle half of the width: scale 100 / 200
        // = 0.5 and offset (1 − 0.5) / 2 = 0.25, with full height at offset 0.
        Assert.Equal(new Vector2(0.25f, 0f), quad.gameObject.renderer.material.GetTextureOffset("_MainTex"));
        Assert.Equal(new Vector2(0.5f, 1f), quad.gameObject.renderer.material.GetTextureScale("_MainTex"));
    }

    [Fact]
    public void RenderTestWritesTheCompositionOnRAndTheThumbnailOnT()
    {
        // The render test writes into content/test under Application.dataPath, not the per-test
        // persistent data folder.
        var folder = Directory.CreateDirectory(Path.Combine(Application.dataPath, "content/test")).FullName;
        var gameObject = new GameObject("RenderTest");
        var renderTest = gameObject.AddComponent<RenderTest>();
        renderTest.RenderCamera = gameObject.AddComponent<Camera>();
        renderTest.RenderLayerMaterial = new Material();
        renderTest.Background = new Texture2D(120, 80);
        renderTest.Foreground = new Texture2D(120, 80);

        Input.PressKey(KeyCode.R);
        Run(1);
        Input.PressKey(KeyCode.T);
        Run(1);

        var image = new Texture2D(2, 2);
        image.LoadImage(File.ReadAllBytes(Path.Combine(folder, "composition.png")));
        Assert.Equal((120, 80), (image.width, image.height));
        image.LoadImage(File.ReadAllBytes(Path.Combine(folder, "thumbnail.png")));
        // The composition keeps the 120 × 80 input size, while the thumbnail is a fixed 256-pixel
        // square.
        Assert.Equal((256, 256), (image.width, image.height));
    }

    [Fact]
    public void LoadingScreenGlowPulsesAndItsSpinnerTurns()
    {
        Start();
        var loading = UIController.InstantiateView<LoadingScreen>();
        Run(2);
        var alpha = loading.Glow.Target.color.a;
        var rotation = loading.Spinner.transform.localRotation;
        Run(1);
        // The two samples are one frame apart, so both the glow's alpha and the spinner's z
        // rotation must change within a single frame.
        Assert.NotEqual(alpha, loading.Glow.Target.color.a);
        Assert.NotEqual(rotation.z, loading.Spinner.transform.localRotation.z);
    }
}
