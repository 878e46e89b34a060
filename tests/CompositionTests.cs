/*
 * Drives the capture flow from start to finish. A made-up camera frame with a red figure on a
 * green backdrop is keyed on the colour key screen, carried into the composition screen and
 * rendered to a PNG for the share screen. A second test runs the chroma key filter alone on the
 * same frame. A third checks the desktop share screen's save, share and back buttons.
 */
using System.IO;
using System.Linq;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Data;
using DALTETEC.Photobomb.Processing;
using DALTETEC.Photobomb.UI;
using UnityEngine;
using ValroRa.Toolkit;
using ValroRa.UI;
using Xunit;

public class CompositionTests : Harness
{
    private static readonly Color Green = new Color(0f, 1f, 0f), Red = new Color(1f, 0f, 0f);

    /// A 140 x 80 green frame with a red figure at x 40..99, y 20..59, which has a one-pixel green hole at (70, 40).
    private static Texture2D FrameWithFigure()
    {
        var frame = new Texture2D(140, 80);
        frame.SetPixels(Enumerable.Range(0, 140 * 80).Select(i =>
        {
            int x = i % 140, y = i / 140;
            // Pixel i lies at x = i % 140, y = i / 140; e.g. i = 5670 gives (70, 40), the hole,
            // which stays green although it lies inside the red rectangle.
            return x >= 40 && x < 100 && y >= 20 && y < 60 && !(x == 70 && y == 40) ? Red : Green;
        }).ToArray());
        return frame;
    }

    [Fact]
    public void TakeKeysTheFrameRendersTheCompositionAndOpensShare()
    {
        SkipTutorial();
        Start();
        RunUntil(() => CachedAssets().Length == 6);
        Session.SetActivePhoto("dam-1932");
        WebCamTexture.devices = new[] { new WebCamDevice("back", false) };
        WebCamTexture.frame = FrameWithFigure();
        var colorKey = Session.TransitionToScreen<ColorKeyScreen>(Top);
        // The press only samples the frame once the capture has faded in; (10, 10) falls on the
        // green backdrop, which the KeyColor assertion below relies on.
        RunUntil(() => colorKey.Background.alpha == 1f);
        Input.Press(new Vector3(10f, 10f, 0f));
        Run(1);
        colorKey.ContinueButton.onClick.Invoke();

        var composition = (CompositionScreen)Top;
        Assert.Same(colorKey.CaptureOutput.CaptureTexture, composition.CaptureOutput.CaptureTexture);
        Assert.Equal(Green, composition.CaptureOutput.KeyColor);
        // dam-1932 is the black-and-white fixture photo, so the capture image is switched to
        // grayscale.
        Assert.Equal(1f, composition.CaptureOutput.Image.material.GetFloat("_Grayscale"));
        RunUntil(() => composition.BackgroundImage.texture != null && composition.ForegroundMaterial.GetTexture("_MaskTex") != null);
        Assert.Equal(new Vector2(1080f, 720f), composition.BackgroundImage.rectTransform.sizeDelta);

        composition.TakeButton.onClick.Invoke();
        Assert.IsType<LoadingScreen>(Top);
        var share = RunUntilPresented<ShareScreen>();
        Assert.True(Session.RenderCamera.camera.targetTexture == null, "The render texture is kept.");
        // 120 × 80 keeps the frame's 80-pixel height at the background's 1080:720 ratio (80 × 1.5
        // = 120), not the 140-pixel camera width.
        Assert.Equal(120, share.CompositionImage.texture.width);
        Assert.Equal(80, share.CompositionImage.texture.height);
        var png = new Texture2D(2, 2);
        png.LoadImage(File.ReadAllBytes(Path.Combine(Local.TemporaryPath, "composition.png")));
        Assert.Equal((120, 80), (png.width, png.height));
    }

    [Fact]
    public void SmartChromaKeyClearsTheBackdropKeepsTheFigureAndFillsItsSmallHole()
    {
        Texture2D keyed = null;
        // 0.03 and 0.02 are the same sensitivity and smoothness the colour key material receives.
        CoroutineWorker.Run(ImageFilters.SmartChromaKey(FrameWithFigure(), Green, 0.03f, 0.02f, t => keyed = t));
        RunUntil(() => keyed != null);

        Assert.Equal(0f, keyed.GetPixel(5, 5).a);
        Assert.Equal(0f, keyed.GetPixel(120, 70).a);
        Assert.Equal(1f, keyed.GetPixel(50, 30).a);
        Assert.Equal(1f, keyed.GetPixel(70, 40).a);
    }

    [Fact]
    public void ShareSavesOnTheDesktopAndSaysSharingIsUnavailable()
    {
        Start();
        RunUntil(() => Session.Photos != null && Session.Photos.Count == 3);
        Session.SetActivePhoto("bevrijding-1945");
        var share = UIController.InstantiateView<ShareScreen>();
        share.Initialize(new Texture2D(30, 20));
        Assert.True(File.Exists(Path.Combine(Local.TemporaryPath, "composition.png")));

        share.SaveButton.onClick.Invoke();
        Assert.Equal("De foto is bewaard in je fotogalerij.", share.MessageText.text);
        share.ShareButton.onClick.Invoke();
        Assert.Equal("Delen is op dit toestel niet beschikbaar.", share.MessageText.text);
        share.BackButton.onClick.Invoke();
        Assert.IsType<PhotoGalleryScreen>(Top);
    }
}
