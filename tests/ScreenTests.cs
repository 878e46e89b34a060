/*
 * Walks the screens between the gallery and the colour key: gallery buttons, the photo preview,
 * picking a key colour by tapping the camera image, switching cameras, going back, and the
 * no-camera case. OpenPreview and OpenColorKey chain the steps. They skip the tutorial, wait for
 * three gallery buttons and press the chosen photo, so each test starts on the screen it checks
 * with a made-up camera frame installed.
 */
using System.Linq;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : Harness
{
    private PhotoSelectButton[] Buttons(PhotoGalleryScreen gallery) =>
        Enumerable.Range(0, gallery.ButtonContainer.childCount).Select(i => gallery.ButtonContainer.GetChild(i).GetComponent<PhotoSelectButton>()).ToArray();

    private PhotoPreviewScreen OpenPreview(string photoID)
    {
        SkipTutorial();
        Start();
        var gallery = (PhotoGalleryScreen)Top;
        RunUntil(() => Buttons(gallery).Length == 3);
        Buttons(gallery).Single(b => b.Photo.ID == photoID).Button.onClick.Invoke();
        return (PhotoPreviewScreen)Top;
    }

    /// A landscape camera frame, green below its middle row and red above.
    private static Texture2D GreenAndRedFrame()
    {
        var frame = new Texture2D(160, 90);
        // Row = i / 160, so rows 0 to 44 are green and 45 to 89 red; e.g. i = 7200 is row 45, the
        // first red pixel.
        frame.SetPixels(Enumerable.Range(0, 160 * 90).Select(i => i / 160 < 45 ? new Color(0f, 1f, 0f) : new Color(1f, 0f, 0f)).ToArray());
        return frame;
    }

    private ColorKeyScreen OpenColorKey(params WebCamDevice[] devices)
    {
        WebCamTexture.devices = devices;
        WebCamTexture.frame = GreenAndRedFrame();
        OpenPreview("dam-1932").ContinueButton.onClick.Invoke();
        var colorKey = (ColorKeyScreen)Top;
        // With no device the background never fades in, so waiting for it would time out.
        if (devices.Length > 0) RunUntil(() => colorKey.Background.alpha == 1f);
        return colorKey;
    }

    [Fact]
    public void GalleryListsEachAvailablePhotoOnceAlsoThoseCachedBeforeItOpened()
    {
        Start();
        RunUntil(() => CachedAssets().Length == 6);
        // The tutorial is not skipped here; the press dismisses its coach mark so the gallery
        // appears.
        Input.Press(Vector3.zero);
        var gallery = RunUntilPresented<PhotoGalleryScreen>();
        RunUntil(() => Buttons(gallery).Length == 3 && Buttons(gallery).All(b => b.ThumbnailImage.gameObject.activeSelf));

        var vrijthof = Buttons(gallery).Single(b => b.Photo.ID == "vrijthof-1958");
        Assert.Equal("KERMIS OP HET VRIJTHOF", vrijthof.DescriptionText.text);
        Assert.Equal("1958", vrijthof.DateText.text);
        // For this portrait photo the thumbnail shows the middle two thirds of the height: y = 1/6
        // leaves 1/6 above and below, as 1/6 + 2/3 + 1/6 = 1.
        Assert.Equal(1f / 6f, vrijthof.ThumbnailImage.uvRect.y, 4);
        Assert.Equal(2f / 3f, vrijthof.ThumbnailImage.uvRect.height, 4);

        // A relaunch over the filled cache must not add the remote's three photos a second time;
        // ten extra frames give late duplicates a chance to appear.
        Start();
        gallery = (PhotoGalleryScreen)Top;
        RunUntil(() => Log.Contains("Received 3 photos from remote."));
        Run(10);
        Assert.Equal(3, Buttons(gallery).Length);
    }

    [Fact]
    public void PhotoButtonOpensItsPreviewAndBackReturnsToTheGallery()
    {
        var preview = OpenPreview("vrijthof-1958");
        Assert.Equal("vrijthof-1958", Session.ActivePhoto.ID);
        Assert.Equal("KERMIS OP HET VRIJTHOF", preview.DescriptionText.text);
        Assert.Equal("1958", preview.DateText.text);
        RunUntil(() => preview.PhotoImage.texture != null);
        Assert.Equal(80, preview.PhotoImage.texture.width);

        preview.BackButton.onClick.Invoke();
        Assert.IsType<PhotoGalleryScreen>(Top);
    }

    [Fact]
    public void TapPicksTheKeyColourUnderItForTheBackAndFrontCamera()
    {
        var colorKey = OpenColorKey(new WebCamDevice("back", false), new WebCamDevice("front", true));
        Assert.True(colorKey.SwitchCameraButton.gameObject.activeSelf);
        Assert.False(colorKey.ContinueButton.gameObject.activeSelf);

        // With the back camera a press at 20% of the width reads the green half of the frame, and
        // at 80% the red half.
        Input.Press(new Vector3(0.2f * Screen.width, 0.5f * Screen.height, 0f));
        Run(1);
        Assert.Equal(new Color(0f, 1f, 0f), colorKey.CaptureOutput.KeyColor);
        var material = colorKey.CaptureOutput.Image.material;
        // The key colour also reaches the material as converted components; these expected values
        // are the ones for pure green.
        Assert.Equal(0.5866f, material.GetFloat("_KeyY"), 4);
        Assert.Equal(0.7132f * -0.5866f, material.GetFloat("_KeyCr"), 4);
        Assert.Equal(0.5647f * -0.5866f, material.GetFloat("_KeyCb"), 4);
        // These match the thresholds SmartChromaKey receives in the composition tests.
        Assert.Equal(0.03f, material.GetFloat("_Sensitivity"));
        Assert.Equal(0.02f, material.GetFloat("_Smoothness"));
        Assert.True(colorKey.ContinueButton.gameObject.activeSelf);
        Assert.False(colorKey.CoachMark.gameObject.activeSelf);

        Input.Press(new Vector3(0.8f * Screen.width, 0.5f * Screen.height, 0f));
        Run(1);
        Assert.Equal(new Color(1f, 0f, 0f), colorKey.CaptureOutput.KeyColor);

        colorKey.SwitchCameraButton.onClick.Invoke();
        // The switch restarts capture on the other device; the wait covers the new texture
        // starting to play.
        RunUntil(() => colorKey.CaptureOutput.CaptureTexture.deviceName == "front" && colorKey.CaptureOutput.CaptureTexture.isPlaying);
        Input.Press(new Vector3(0.2f * Screen.width, 0.5f * Screen.height, 0f));
        Run(1);
        // The front camera reverses the sides, so the same 20% press now reads red.
        Assert.Equal(new Color(1f, 0f, 0f), colorKey.CaptureOutput.KeyColor);
    }

    [Fact]
    public void WithOnlyAFrontCameraSwitchCameraKeepsItsCapture()
    {
        var colorKey = OpenColorKey(new WebCamDevice("front", true));
        Assert.True(colorKey.SwitchCameraButton.gameObject.activeSelf);
        colorKey.SwitchCameraButton.onClick.Invoke();
        // With one device there is nothing to switch to, and the same front capture keeps playing.
        Run(2);
        Assert.Equal("front", colorKey.CaptureOutput.CaptureTexture.deviceName);
        Assert.True(colorKey.CaptureOutput.CaptureTexture.isPlaying);
    }

    [Fact]
    public void BackAndAndroidBackKeyStopTheCaptureAndReturnToThePreview()
    {
        var colorKey = OpenColorKey(new WebCamDevice("back", false));
        Assert.False(colorKey.SwitchCameraButton.gameObject.activeSelf);
        var capture = colorKey.CaptureOutput.CaptureTexture;
        colorKey.BackButton.onClick.Invoke();
        Assert.False(capture.isPlaying);
        Assert.IsType<PhotoPreviewScreen>(Top);

        ((PhotoPreviewScreen)Top).ContinueButton.onClick.Invoke();
        colorKey = (ColorKeyScreen)Top;
        RunUntil(() => colorKey.Background.alpha == 1f);
        // The Escape key acts as the back key only once the platform is Android.
        Application.platform = RuntimePlatform.Android;
        Input.PressKey(KeyCode.Escape);
        Run(1);
        Assert.False(colorKey.CaptureOutput.CaptureTexture.isPlaying);
        Assert.IsType<PhotoPreviewScreen>(Top);
    }

    [Fact]
    public void WithoutACameraTheErrorIsLoggedAndNoCaptureStarts()
    {
        var colorKey = OpenColorKey();
        Run(10);
        Assert.Contains("No camera device found.", Log);
        Assert.Null(colorKey.CaptureOutput.CaptureTexture);
        // Alpha 0 shows the background never faded in without a capture.
        Assert.Equal(0f, colorKey.Background.alpha);
    }
}
