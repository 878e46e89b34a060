using ValroRa.Toolkit;
using ValroRa.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Behavior for rendering capture output.
	/// </summary>
	public class CaptureOutput : UIView
	{	
		/// <summary>
		/// The image container.
		/// </summary>
		public RawImage Image;
		
		/// <summary>
		/// The chroma key material.
		/// </summary>
		public Material ChromaKeyMaterial;
		
		/// <summary>
		/// A delegate receiving events for this capture.
		/// </summary>
		public ICaptureOutputDelegate Delegate;
		
		/// <summary>
		/// Gets the active camera device.
		/// </summary>
		/// <value>The active camera.</value>
		public WebCamDevice ActiveCamera { get; private set; }
		
		/// <summary>
		/// Gets the capture texture.
		/// </summary>
		public WebCamTexture CaptureTexture { get; private set; }
		
		/// <summary>
		/// Gets or sets the key color.
		/// </summary>
		/// <value>The key color.</value>
		public Color KeyColor { get; private set; }
		
		/// <summary>
		/// Gets or sets the chroma key sensitivity.
		/// </summary>
		/// <value>The chroma key sensitivity.</value>
		public float ChromaKeySensitivity = 0.024f;
		
		/// <summary>
		/// Gets or sets the chroma key smoothness.
		/// </summary>
		/// <value>The chroma key smoothness.</value>
		public float ChromaKeySmoothness = 0.29f;

		//
		// Private Members		
		//
		bool _grayscale;
		/// <summary>
		/// This is cleared on every capture start, so the first updated frame of a new capture
		/// shows the texture exactly once.
		/// </summary>
		bool _captureFormatKnown;
		/// <summary>
		/// These are indices into WebCamTexture.devices, or -1 when no device of that facing
		/// exists.
		/// </summary>
		int _frontCameraDeviceID;
		int _backCameraDeviceID;
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		void Awake ()
		{
			Utility.AssertInspectorPropertyNotNull("Image", this.Image, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("ChromaKeyMaterial", this.ChromaKeyMaterial, this.gameObject);
			
			_captureFormatKnown = false;
			_frontCameraDeviceID = -1;
			_backCameraDeviceID = -1;
			// The image stays hidden until a frame has arrived and the orientation has been
			// applied.
			this.Image.enabled = false;			
		}
		
		/// <summary>
		/// Updates the component.
		/// </summary>
		void Update()
		{
			if(CaptureTexture != null && CaptureTexture.isPlaying && !_captureFormatKnown && CaptureTexture.didUpdateThisFrame)
			{
				// Need to use the WebCamTexture dimensions directly in case rendering to the visible output window is toggled off.
				// videoRotationAngle and videoVerticallyMirrored are not available immediately after calling play ()
				_captureFormatKnown = true;
				// The flag is set before the coroutine starts, so later frames do not start it
				// again.
				StartCoroutine (ShowCaptureTexture (5));
			}			
		}
		
		/// <summary>
		/// Shows the capture texture.
		/// </summary>
		/// <returns>The capture texture.</returns>
		/// <param name="delayFrames">Delay frames.</param>
		IEnumerator ShowCaptureTexture(int delayFrames)
		{
			// Each WaitForEndOfFrame yields one frame. With 5, the image appears five frames after
			// the first updated frame.
			for(int i = 0; i < delayFrames; i++)
			{
				yield return new WaitForEndOfFrame();
			}
			
			this.Image.texture = this.CaptureTexture;
			this.Image.enabled = true;
			
			UpdateSizeAndOrientation();
			
			if(this.Delegate != null)
			{
				this.Delegate.OnCaptureStarted(this, CaptureTexture);
			}			
		}
		
		/// <summary>
		/// Adopts an existing active capture from another CaptureOutput object.
		/// </summary>
		/// <param name="existingCapture">Existing capture session</param>
		public void AdoptExistingCapture(CaptureOutput existingCapture)
		{
			// Both outputs now refer to the same WebCamTexture, so StopCapture on either one stops
			// it for both. _captureFormatKnown is still false here, so the next updated frame
			// makes Update show it on this output too.
			CaptureTexture = existingCapture.CaptureTexture;
			
			EnumerateCameras();
			
			// If no device name matches, ActiveCamera keeps its previous value.
			for(int i = 0; i < WebCamTexture.devices.Length; i++)
			{
				if(WebCamTexture.devices[i].name == this.CaptureTexture.deviceName)
				{
					ActiveCamera = WebCamTexture.devices[i];
					break;
				}
			}
			
			KeyColor = existingCapture.KeyColor;
			UpdateColorKeyAlgorithm();
		}
		
		/// <summary>
		/// Enumerates the camera devices and caches the deviceIDs
		/// </summary>
		void EnumerateCameras()
		{
			bool foundFrontCamera = false;
			bool foundBackCamera = false;
			// The first device of each facing wins, but the delegate hears about every device.
			for(int i = 0; i < WebCamTexture.devices.Length; i ++)
			{
				if(!foundFrontCamera && WebCamTexture.devices[i].isFrontFacing == true)
				{
					_frontCameraDeviceID = i;
					foundFrontCamera = true;
				}
				
				if(!foundBackCamera && WebCamTexture.devices[i].isFrontFacing == false)
				{
					_backCameraDeviceID = i;
					foundBackCamera = true;
				}
				
				if(this.Delegate != null)
				{
					Delegate.OnCaptureDeviceFound(this, WebCamTexture.devices[i]);
				}				
			}
			
			// This resets the index when a rescan no longer finds that facing.
			if(!foundFrontCamera)
			{
				_frontCameraDeviceID = -1;
			}
			
			if(!foundBackCamera)
			{
				_backCameraDeviceID = -1;
			}
		}
		
		/// <summary>
		/// Selects a favorable capture device and begins capturing images from it.
		/// </summary>
		/// <param name="preferFrontFacingCamera">Whether preference should be given to front-facing cameras</param>
		public void StartCapture(bool preferFrontFacingCamera = false)
		{
			EnumerateCameras();
			
			if (_backCameraDeviceID > -1 || _frontCameraDeviceID > -1)
			{
                // Front is used when it exists and is preferred, or when there is no back camera.
                // Otherwise back is used.
                if((_frontCameraDeviceID > -1 && preferFrontFacingCamera) || _backCameraDeviceID == -1)
                {
				    StartCapture (WebCamTexture.devices [_frontCameraDeviceID]);
                }
                else
                {
                    StartCapture (WebCamTexture.devices [_backCameraDeviceID]);
                }
			}
			else
			{
				Debug.LogError ("No camera device found.");
			}
		}
		
		/// <summary>
		/// Begins image capture with the given camera device.
		/// </summary>
		/// <param name="camera">Capture camera</param>
		void StartCapture (WebCamDevice camera)
		{
			StartCoroutine (StartCaptureAsync (camera));
		}
		
		/// <summary>
		/// Starts image capture with the given camera device.
		/// </summary>
		/// <returns>async coroutine</returns>
		/// <param name="camera">Capture camera</param>
		IEnumerator StartCaptureAsync (WebCamDevice camera)
		{
			ActiveCamera = camera;
			
			_captureFormatKnown = false;

			yield return new WaitForEndOfFrame();
			
			// The size and rate are requests. Layout and sampling later read CaptureTexture.width
			// and height instead.
			CaptureTexture = new WebCamTexture (ActiveCamera.name, 1280, 720, 30);
			CaptureTexture.Play();
		}
		
		/// <summary>
		/// Stops the active capture session.
		/// </summary>
		public void StopCapture()
		{
			if(CaptureTexture != null && CaptureTexture.isPlaying)
			{
				CaptureTexture.Stop();
				
				if(this.Delegate != null)
				{
					Delegate.OnCaptureStopped(this);
				}
			}
		}
		
		/// <summary>
		/// Gets the current frame of the capture as a Texture2D
		/// </summary>
		/// <returns>The image.</returns>
		public Texture2D GetTexture2D()
		{
			// This requires a started capture and allocates a full-size CPU copy on every call.
			Texture2D currentFrame = new Texture2D(CaptureTexture.width, CaptureTexture.height, TextureFormat.ARGB32, false);
			currentFrame.SetPixels(CaptureTexture.GetPixels(0, 0, CaptureTexture.width, CaptureTexture.height));
			currentFrame.Apply();
			
			return currentFrame;
		}
		
		/// <summary>
		/// Switches the active camera to a new one.
		/// </summary>
		public void SwitchCamera()
		{
			// Switching needs both a front and a back camera. Otherwise this does nothing.
			if(_frontCameraDeviceID == -1 || _backCameraDeviceID == -1)
			{
				return;
			}

			bool currentIsFront = ActiveCamera.isFrontFacing;
			StopCapture();
			
			if(currentIsFront)
			{
			    StartCapture(WebCamTexture.devices[_backCameraDeviceID]);
			}
			else
			{	
				StartCapture(WebCamTexture.devices[_frontCameraDeviceID]);
			}			
		}
		
		public bool IsFrontCameraAvailable
		{
			get
			{
				return _frontCameraDeviceID > -1;
			}
		}
		
		public void PickKeyColor(Vector2 screenPosition)
		{
			// On mobile this needs at least one active touch, and only the first touch is tested
			// against the UI.
			bool isUIEvent = Application.isMobilePlatform?UIController.EventSystem.IsPointerOverGameObject (Input.GetTouch (0).fingerId) : UIController.EventSystem.IsPointerOverGameObject ();

			if(isUIEvent)
			{
				return;
			}

            KeyColor = SamplePickedColor(screenPosition);
            UpdateColorKeyAlgorithm();
			
			if(Delegate != null)
			{
				Delegate.OnSetKeyColor(this, KeyColor);
			}		
		}
		
		public bool Grayscale
		{
			get
			{
				return _grayscale;
			}
			set
			{
				_grayscale = value;
				UpdateColorKeyAlgorithm();				
			}
		}
		
		/// <summary>
		/// This maps a screen position to 0..1 texture coordinates, allowing for the rotated
		/// portrait display and front-camera mirroring. For a back camera in landscape, a tap at
		/// (480, 270) on a 960x540 screen gives (0.5, 0.5).
		/// </summary>
		Color SamplePickedColor(Vector2 screenPosition)
		{

            float screenWidth = Screen.width;
            float screenHeight = Screen.height;
            float normalizedX;
            float normalizedY;

            // Convert the screen coordinates to texture coordinates.
            if (UIController.LogicalOrientation == DeviceOrientation.Portrait)
            {
                if (ActiveCamera.isFrontFacing)
                {
                    // This equals 1 - y/height, so both portrait branches give the same X and
                    // differ only in the Y flip.
                    normalizedX = (screenHeight - screenPosition.y) / screenHeight;
                    normalizedY = 1.0f - (screenPosition.x / screenWidth);
                }
                else
                {
                    normalizedX = 1.0f - (screenPosition.y / screenHeight);
                    normalizedY = screenPosition.x / screenWidth;
                }
            }
            else
            {
                if (ActiveCamera.isFrontFacing)
                {
                    normalizedX = screenPosition.x / screenWidth;
                    normalizedY = 1.0f - (screenPosition.y / screenHeight);
                }
                else
                {
                    normalizedX = screenPosition.x / screenWidth;
                    normalizedY = screenPosition.y / screenHeight;
                }
            }

	        Texture2D currentFrame = this.GetTexture2D();

			if(currentFrame != null)
			{
				Color sampledColor = currentFrame.GetPixelBilinear(normalizedX, normalizedY);
				
				// The temporary frame copy is freed at once, because every pick allocates a full
				// frame.
				GameObject.DestroyImmediate(currentFrame);
				currentFrame = null;
				System.GC.Collect();
				
				return sampledColor;
			}
			
			return Color.black;
		}
		
		void UpdateColorKeyAlgorithm()
		{
			// The key color becomes luma Y and chroma Cr/Cb using BT.601-style weights. Pure green
			// (0,1,0) gives Y 0.5866, Cr -0.4184, Cb -0.3312.
			float keyY = 0.2989f * KeyColor.r + 0.5866f * KeyColor.g + 0.1145f * KeyColor.b;
            float keyCr = 0.7132f * (KeyColor.r - keyY);
            float keyCb = 0.5647f * (KeyColor.b - keyY);
			
			// Image.material then returns ChromaKeyMaterial itself, so the values below land on
			// that material for every graphic that uses it.
			this.Image.material = this.ChromaKeyMaterial;
			
			this.Image.material.SetTexture("_MainTex", this.CaptureTexture);
			this.Image.material.SetFloat("_KeyY", keyY);
			this.Image.material.SetFloat("_KeyCr", keyCr);
			this.Image.material.SetFloat("_KeyCb", keyCb);
			this.Image.material.SetFloat("_Grayscale", this.Grayscale?1.0f:0.0f);
			UpdateKeyParameters();
		}
		
		/// <summary>
		/// This pushes only sensitivity and smoothness. It writes to Image.material, so
		/// UpdateColorKeyAlgorithm must already have assigned the key material.
		/// </summary>
		public void UpdateKeyParameters ()
		{
			this.Image.material.SetFloat("_Sensitivity", ChromaKeySensitivity);
			this.Image.material.SetFloat("_Smoothness", ChromaKeySmoothness);	
		}		
		
		public void UpdateSizeAndOrientation () 
		{
			this.Image.rectTransform.localPosition = Vector3.zero;			
			this.Image.rectTransform.localScale = Vector3.one;
			
			if(Application.isEditor)
			{
				// Rotate sideways so renders correctly in the editor (with a single camera).
				this.Image.rectTransform.rotation = Quaternion.AngleAxis(90.0f, Vector3.forward);
			}
			else
			{					
				this.Image.rectTransform.rotation = Quaternion.AngleAxis(this.CaptureTexture.videoRotationAngle, Vector3.forward);
			}
			
			if(this.CaptureTexture.videoVerticallyMirrored)
			{
				this.Image.rectTransform.localScale = Vector3.Scale(this.Image.rectTransform.localScale, new Vector3(1.0f, -1.0f, 1.0f));
			}
			
			if(ActiveCamera.isFrontFacing)
			{
				this.Image.rectTransform.localScale = Vector3.Scale(this.Image.rectTransform.localScale, new Vector3(-1.0f, 1.0f, 1.0f));
			}
			
			// In portrait the back camera gets an extra 180° on top of videoRotationAngle.
			if(Screen.orientation == ScreenOrientation.Portrait)
			{
				if(!ActiveCamera.isFrontFacing)
				{
					this.Image.rectTransform.Rotate(Vector3.forward, 180.0f);
				}
			}		
			
			// The image covers the view, so one axis overflows rather than leaving bars. Logical
			// 1024x768 (1.333) with a 1280x720 capture (1.778) gives a width of 768 * 1.778 ≈ 1365
			// and a height of 768.
			float compRatio = UIController.LogicalSize.x / UIController.LogicalSize.y;
			float imageRatio = (float)this.CaptureTexture.width / (float)this.CaptureTexture.height;
			
			float fitWidth = 0;
			float fitHeight = 0;
			if(UIController.LogicalOrientation == DeviceOrientation.Portrait)
			{
				// In portrait the width and height are swapped because sizeDelta is in the image's
				// own axes, which are turned 90°.
				fitWidth = UIController.LogicalSize.y;
				fitHeight = UIController.LogicalSize.x;
				
				// Rotate the image ratio to portrait.
				imageRatio = 1.0f / imageRatio;
				
				if(imageRatio > compRatio)
				{
					fitHeight = fitWidth * imageRatio;					
				}
				
				if(imageRatio < compRatio)
				{
					fitWidth = fitHeight / imageRatio;
				}				
			}
			else
			{
				fitWidth = UIController.LogicalSize.x;
				fitHeight = UIController.LogicalSize.y;
				
				if(imageRatio > compRatio)
				{
					fitWidth = fitHeight * imageRatio;					
				}
				
				if(imageRatio < compRatio)
				{
					fitHeight = fitWidth / imageRatio;
				}
			}			
						
			this.Image.rectTransform.sizeDelta = new Vector2(fitWidth, fitHeight);			
		}
	}	
}
