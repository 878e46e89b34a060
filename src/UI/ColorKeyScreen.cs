using ValroRa.Data;
using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Model;
using DALTETEC.Photobomb.Native;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI 
{
	/// <summary>
	/// Color key screen which communicates with Session manager.
	/// </summary>
	public class ColorKeyScreen : UIView, ICaptureOutputDelegate
	{	
		/// <summary>
		/// The back button.
		/// </summary>
		public Button BackButton;

		/// <summary>
		/// The continue button.
		/// </summary>
		public Button ContinueButton;
		
		/// <summary>
		/// The switch camera button.
		/// </summary>
		public Button SwitchCameraButton;
		
		/// <summary>
		/// Takes control of the camera output.
		/// </summary>
		public CaptureOutput CaptureOutput;
		
		/// <summary>
		/// The background panel.
		/// </summary>
		public CanvasGroup Background;
		
		/// <summary>
		/// Whether to enable the controls sliders.
		/// </summary>
		public bool EnableSliders;
		
		/// <summary>
		/// The sensitivity slider.
		/// </summary>
		public Slider SensitivitySlider;

		/// <summary>
		/// The smoothness slider.
		/// </summary>
		public Slider SmoothnessSlider;
		
		/// <summary>
		/// The sensitivity label.
		/// </summary>
		public Text SensitivityLabel;
		
		/// <summary>
		/// The smoothness label.
		/// </summary>
		public Text SmoothnessLabel;
		
		public RectTransform CoachMark;

		public CanvasGroup ControlsGroup;
		
		
		public Text CoachmarkText;
		public Text ContinueButtonText;
		
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		void Awake ()
		{
			Utility.AssertInspectorPropertyNotNull("BackButton", this.BackButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("ContinueButton", this.ContinueButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("SwitchCameraButton", this.SwitchCameraButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("CaptureOutput", this.CaptureOutput, this.gameObject);
			
			// The controls and background stay hidden until Start and OnCaptureStarted reveal
			// them.
			ControlsGroup.alpha = 0.0f;
			this.Background.alpha = 0.0f;
			this.CaptureOutput.Delegate = this;
			// Setting Grayscale runs UpdateColorKeyAlgorithm, which binds ChromaKeyMaterial to the
			// image. UpdateKeyParameters below needs that material in place.
			this.CaptureOutput.Grayscale = false;
			
			if(UIController.LogicalOrientation != DeviceOrientation.Portrait)
			{
				// In non-portrait layouts the coach mark moves 125 units down.
				this.CoachMark.GetComponent<RectTransform>().localPosition = new Vector3(0.0f, -125.0f, 0.0f);
			}
			
			if(EnableSliders)
			{						
				this.SensitivitySlider.onValueChanged.AddListener(delegate(float newValue) { 
					this.CaptureOutput.ChromaKeySensitivity = newValue;
					this.CaptureOutput.UpdateKeyParameters();
					this.SensitivityLabel.text = string.Format("{0:0.000}", newValue);
				});
				this.SmoothnessSlider.onValueChanged.AddListener(delegate(float newValue) { 
					this.CaptureOutput.ChromaKeySmoothness = newValue;
					this.CaptureOutput.UpdateKeyParameters();
					this.SmoothnessLabel.text = string.Format("{0:0.000}", newValue);
				});
			}
			else
			{
				// With the sliders off both values start at zero. Each later pick sets them to
				// 0.03 and 0.02.
				this.CaptureOutput.ChromaKeySensitivity = 0.0f;
				this.CaptureOutput.ChromaKeySmoothness = 0.0f;
				this.CaptureOutput.UpdateKeyParameters();
			}
		}	
		
		void Start()
		{
			this.CoachmarkText.text = Localization.LocalizedString("colorkey_instructions").ToUpper();
			this.ContinueButtonText.text = Localization.LocalizedString("colorkey_continue").ToUpper();
			
			CoachMark.gameObject.SetActive(true);
			ContinueButton.gameObject.SetActive(false);			
			SensitivitySlider.gameObject.SetActive(EnableSliders);
			SmoothnessSlider.gameObject.SetActive(EnableSliders);

			// This is only the initial state. OnCaptureDeviceFound also shows the button when
			// enumeration finds a front camera.
			SwitchCameraButton.gameObject.SetActive(CaptureOutput.IsFrontCameraAvailable);

			ControlsGroup.alpha = 1.0f;

			NativePlatform.Instance.GATrackPageview(Session.ActivePhoto.TrackingID + "/background-filter");

			// An existing capture is reused, whether adopted or started earlier. A new one starts
			// only when there is none.
			if (CaptureOutput.CaptureTexture == null) {
				CaptureOutput.StartCapture ();
			}
		}
		
		void Update()
		{
			if(Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
			{
				OnBackButtonPressed();
				return;
			}
			
			// Clicks over UI are ignored inside CaptureOutput.PickKeyColor.
			if(Input.GetMouseButtonDown(0))
			{
				PickKeyColor(Input.mousePosition);
			}
		}
		
		/// <summary>
		/// Callback when the back button is pressed.
		/// </summary>
		public void OnBackButtonPressed()
		{
			CaptureOutput.StopCapture();
			
			ContinueButton.gameObject.SetActive(true);
			CoachMark.gameObject.SetActive(false);
			
			PhotoPreviewScreen nextScreen = Session.TransitionToScreen<PhotoPreviewScreen>(this);
			nextScreen.Initialize(true);
		}
		
		/// <summary>
		/// Callback when the continue button is pressed.
		/// </summary>
		public void OnContinueButtonPressed()
		{			
			// Capture keeps running here; the next screen receives this CaptureOutput.
			CompositionScreen nextScreen = Session.TransitionToScreen<CompositionScreen>(this);
			nextScreen.Initialize(CaptureOutput);
		}
		
		/// <summary>
		/// Callback when the switch camera button is pressed.
		/// </summary>
		public void OnSwitchCameraButtonPressed()
		{
			this.CaptureOutput.SwitchCamera();
		}
		
		#region ICaptureOutputDelegate members
		
		public void OnCaptureDeviceFound(CaptureOutput captureOutput, WebCamDevice device)
		{
			if(device.isFrontFacing)
			{
				this.SwitchCameraButton.gameObject.SetActive(true);
			}
		}
		
		public void OnCaptureStarted(CaptureOutput captureOutput, WebCamTexture captureTexture)
		{
			this.Background.alpha = 1.0f;
		}
		
		public void OnCaptureStopped(CaptureOutput captureOutput)
		{
		}
		
		public void OnSetKeyColor(CaptureOutput captureOutput, Color keycolorRGB)
		{
			this.ContinueButton.gameObject.SetActive(true);
			this.CoachMark.gameObject.SetActive(false);
		}
		#endregion
		
		/// <summary>
		/// Picks the key color.
		/// </summary>
		/// <param name="pickedPosition">Picked position.</param>
		void PickKeyColor(Vector3 pickedPosition)
		{
			// Each pick overrides any slider values. They reach the material only when the pick is
			// not over UI, because only then does UpdateColorKeyAlgorithm run.
			this.CaptureOutput.ChromaKeySensitivity = 0.03f;
			this.CaptureOutput.ChromaKeySmoothness = 0.02f;
			Vector2 colorCoords = new Vector2(pickedPosition.x, pickedPosition.y);
			this.CaptureOutput.PickKeyColor(colorCoords);
		}
	}
}
