using ValroRa.Toolkit;
using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Model;
using DALTETEC.Photobomb.Processing;
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Composition screen placing the keyed capture between the photo and its foreground.
	/// </summary>
	public class CompositionScreen : UIView
	{
		/// <summary>
		/// The photo behind the capture.
		/// </summary>
		public RawImage BackgroundImage;
		
		/// <summary>
		/// Takes control of the camera output.
		/// </summary>
		public CaptureOutput CaptureOutput;
		
		/// <summary>
		/// The photo in front of the capture, cut out by its mask.
		/// </summary>
		public RawImage ForegroundImage;
		
		/// <summary>
		/// The material that cuts out the foreground by the photo's mask.
		/// </summary>
		public Material ForegroundMaterial;
		
		/// <summary>
		/// The back button.
		/// </summary>
		public Button BackButton;
		
		/// <summary>
		/// The take button.
		/// </summary>
		public Button TakeButton;
		
		/// <summary>
		/// The photo's base image.
		/// </summary>
		Texture2D _baseImage;
		
		/// <summary>
		/// The photo's mask image.
		/// </summary>
		Texture2D _maskImage;
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		void Awake()
		{
			Utility.AssertInspectorPropertyNotNull("BackgroundImage", this.BackgroundImage, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("CaptureOutput", this.CaptureOutput, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("ForegroundImage", this.ForegroundImage, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("ForegroundMaterial", this.ForegroundMaterial, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("BackButton", this.BackButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("TakeButton", this.TakeButton, this.gameObject);
		}
		
		/// <summary>
		/// Adopts the color key screen's capture and shows the active photo's layers.
		/// </summary>
		/// <param name="captureOutput">The color key screen's capture.</param>
		public void Initialize(CaptureOutput captureOutput)
		{
			Photo photo = Session.ActivePhoto;
			
			this.CaptureOutput.AdoptExistingCapture(captureOutput);
			this.CaptureOutput.Grayscale = photo.IsBlackAndWhite;
			
			Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.BaseImage, (Texture2D texture) =>
			{
				_baseImage = texture;
				
				// Fit the photo to the screen.
				float scale = Mathf.Min(UIController.LogicalSize.x / texture.width, UIController.LogicalSize.y / texture.height);
				this.BackgroundImage.texture = texture;
				this.BackgroundImage.rectTransform.sizeDelta = new Vector2(texture.width * scale, texture.height * scale);
				this.ForegroundImage.texture = texture;
				this.ForegroundImage.rectTransform.sizeDelta = this.BackgroundImage.rectTransform.sizeDelta;
			});
			
			Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.MaskImage, (Texture2D texture) =>
			{
				_maskImage = texture;
				
				this.ForegroundMaterial.SetTexture("_MaskTex", texture);
				this.ForegroundImage.material = this.ForegroundMaterial;
			});
		}
		
		/// <summary>
		/// Callback when the back button is pressed.
		/// </summary>
		public void OnBackButtonPressed()
		{
			this.CaptureOutput.StopCapture();
			
			Session.TransitionToScreen<ColorKeyScreen>(this);
		}
		
		/// <summary>
		/// Callback when the take button is pressed: keys the current frame and renders the composition.
		/// </summary>
		public void OnTakeButtonPressed()
		{
			Texture2D frame = this.CaptureOutput.GetTexture2D();
			this.CaptureOutput.StopCapture();
			
			LoadingScreen loadingScreen = UIController.InstantiateView<LoadingScreen>();
			UIController.PresentView(loadingScreen, UIViewPresentationStyle.Immediate);
			
			CoroutineWorker.Run(ImageFilters.SmartChromaKey(frame, this.CaptureOutput.KeyColor, this.CaptureOutput.ChromaKeySensitivity, this.CaptureOutput.ChromaKeySmoothness, (Texture2D capture) =>
			{
				RectTransform captureTransform = this.CaptureOutput.Image.rectTransform;
				
				RenderCamera.CompositionParameters parameters = new RenderCamera.CompositionParameters();
				parameters.photoSize = this.BackgroundImage.rectTransform.sizeDelta;
				parameters.captureSize = captureTransform.sizeDelta;
				parameters.captureScale = captureTransform.localScale;
				parameters.captureRotation = captureTransform.localRotation;
				parameters.capturePosition = captureTransform.localPosition;
				parameters.captureGrayscale = this.CaptureOutput.Grayscale;
				parameters.waterMark = true;
				parameters.background = _baseImage;
				parameters.foregroundBase = _baseImage;
				parameters.foregroundMask = _maskImage;
				parameters.capture = capture;
				
				Texture2D composition = Session.RenderCamera.RenderComposition(parameters);
				
				UIController.DismissView(loadingScreen, UIViewPresentationStyle.Immediate);
				
				ShareScreen nextScreen = Session.TransitionToScreen<ShareScreen>(this);
				nextScreen.Initialize(composition);
			}));
		}
	}
}
