/*
 * Renders image layers offscreen through the attached camera into a new Texture2D.
 * RenderComposition stacks a background, a capture, a masked foreground and an optional watermark
 * as textured quads, while RenderThumbnail center-crops one image into a square. Both point the
 * camera at a temporary RenderTexture and size the orthographic view so one world unit equals one
 * pixel. They then call Render manually, copy the pixels back with ReadPixels and destroy the
 * temporary texture. The quads are parented under this camera's transform.
 */
using UnityEngine;
using ValroRa.UI;

namespace DALTETEC.Photobomb.Controller
{
	[RequireComponent(typeof(Camera))]
    public class RenderCamera : MonoBehaviour
    {
		// ------------------------------------------------------------------------
		#region CONST
		
		private static readonly int BackgroundLayerDepth = 1000;
		/// <summary>
		/// Render queue values; lower queues draw first, so the layers stack as background,
		/// capture, foreground, watermark.
		/// </summary>
		private static readonly int MiddleLayerDepth = 2000;
		private static readonly int ForegroundLayerDepth = 3000;
		private static readonly int WatermarkLayerDepth = 4000;
		
		private static readonly string RenderLayerName = "Render";

		/// <summary>
		/// Distance along z at which every quad is placed; since all layers share it, their order
		/// comes from the render queues alone.
		/// </summary>
		private static readonly float LayerZOffset = 10f;
		
		#endregion
		
		// ------------------------------------------------------------------------
		#region PUBLIC CLASSES
		
		public class CompositionParameters
		{
			/// <summary>
			/// Size of the source photo in the same units as captureSize and capturePosition; only
			/// its y is used, to scale the capture into render pixels.
			/// </summary>
			public Vector3 photoSize = Vector3.one;

			public Vector3 captureScale = Vector3.one;

			public Vector3 captureSize = Vector3.one;
			
			public Quaternion captureRotation = Quaternion.identity;

			public Vector3 capturePosition = Vector3.zero;

			public float captureContrast = 1.0f;

			public Texture2D background;

			public Texture2D foregroundBase;

			public Texture2D foregroundMask;

			public Texture2D capture;

			public bool captureGrayscale = false;

			public bool waterMark = false;
		}
		
		#endregion
		
		// ------------------------------------------------------------------------
		#region PUBLIC MEMBERS
		
		/// <summary>
		/// The material that is applied to all the different layers in a composition.
		/// </summary>
		public Material RenderLayerMaterial;

		public Texture2D WatermarkTexture;
		
		#endregion
	
		// ------------------------------------------------------------------------
		#region RENDER
		
		public Texture2D RenderComposition(CompositionParameters parameters, bool clear = true)
		{
			// The output matches the background texture's pixel size, with a 24-bit depth buffer.
			RenderTexture cameraTexture = new RenderTexture(parameters.background.width,
			                                                parameters.background.height,
			                                                24);
			
			camera.targetTexture = cameraTexture;

			GameObject background = null;
			GameObject middle = null;
			GameObject foreground = null;
			GameObject watermark = null;


			if (parameters.background != null) {			
				background = GameObject.CreatePrimitive(PrimitiveType.Quad);
				background.name = "background";
				// Each quad gets its own copy of RenderLayerMaterial, so setting its render queue
				// and textures leaves the shared material unchanged.
				background.renderer.material = new Material(RenderLayerMaterial);
				background.renderer.material.renderQueue = BackgroundLayerDepth;
				background.renderer.material.mainTexture = parameters.background;
				background.transform.parent = transform;
				background.transform.position = new Vector3(0f, 0f, LayerZOffset);
				// Scaling the unit quad to the texture's pixel size fills the frame once
				// orthographicSize is half the height: for 1024x768 the view is 768 units tall and
				// 1024 wide.
				background.transform.localScale = new Vector3(parameters.background.width, 
				                                              parameters.background.height, 1f);
				background.layer = LayerMask.NameToLayer(RenderLayerName);
			}
			
			if (parameters.capture != null) {			
				middle = GameObject.CreatePrimitive(PrimitiveType.Quad);
				middle.name = "middle";
				middle.renderer.material = new Material(RenderLayerMaterial);
				middle.renderer.material.renderQueue = MiddleLayerDepth;
				middle.renderer.material.mainTexture = parameters.capture;
				middle.renderer.material.SetFloat("_Contrast", parameters.captureContrast);
				middle.renderer.material.SetFloat("_Grayscale", parameters.captureGrayscale ? 1f : 0f);
				middle.transform.parent = transform;
				NormalizeCaptureLayer(ref middle, parameters);
				middle.layer = LayerMask.NameToLayer(RenderLayerName);
			}
			
			if (parameters.foregroundBase != null) {			
				foreground = GameObject.CreatePrimitive(PrimitiveType.Quad);
				foreground.name = "foreground";
				foreground.renderer.material = new Material(RenderLayerMaterial);
				foreground.renderer.material.renderQueue = ForegroundLayerDepth;
				foreground.renderer.material.SetTexture("_MainTex", parameters.foregroundBase);
				foreground.renderer.material.SetTexture("_MaskTex", parameters.foregroundMask);
				foreground.transform.parent = transform;
				foreground.transform.position = new Vector3(0f, 0f, LayerZOffset);
				foreground.transform.localScale = new Vector3(parameters.foregroundBase.width, 
				                                              parameters.foregroundBase.height, 1f);
				foreground.layer = LayerMask.NameToLayer(RenderLayerName);
			}

			if (WatermarkTexture != null && parameters.waterMark) {
				float inset = 10f;
				watermark = GameObject.CreatePrimitive(PrimitiveType.Quad);
				watermark.name = "watermark";
				watermark.renderer.material = new Material(RenderLayerMaterial);
				watermark.renderer.material.renderQueue = WatermarkLayerDepth;
				watermark.renderer.material.mainTexture = WatermarkTexture;
				watermark.transform.parent = transform;
				// Places the watermark in the bottom-right corner, inset 10 pixels: with a
				// 1000x800 background and a 200x100 watermark the center is (390, -340), so its
				// right edge lands at 490 and its bottom at -390.
				watermark.transform.position = new Vector3(parameters.background.width / 2f - WatermarkTexture.width / 2f - inset, -parameters.background.height / 2f + WatermarkTexture.height / 2f + inset, LayerZOffset);
				watermark.transform.localScale = new Vector3(WatermarkTexture.width, WatermarkTexture.height, 1f);
				watermark.layer = LayerMask.NameToLayer(RenderLayerName);
			}

			camera.orthographicSize = parameters.background.height / 2f;
			camera.Render();
			// The camera is disabled after this manual render so Unity does not also render it
			// every frame.
			camera.enabled = false;

			// ReadPixels reads from RenderTexture.active, so the previous active texture is saved
			// and restored around the copy.
			RenderTexture cache = RenderTexture.active;
            // RGB24 keeps no alpha channel.
            Texture2D result = new Texture2D(parameters.background.width, parameters.background.height,
                TextureFormat.RGB24, false);
			RenderTexture.active = camera.targetTexture;
			result.ReadPixels(new Rect(0f, 0f, camera.targetTexture.width, camera.targetTexture.height), 0, 0);
			RenderTexture.active = cache;
			result.Apply();
			camera.targetTexture = null;
			Destroy(cameraTexture);

			// With clear set to false, the layer quads stay in the scene under this camera for the
			// caller.
			if (clear) {
				if (background != null) {
					Destroy(background);
				}

				if (middle != null) {
					Destroy(middle);
				}

				if (foreground != null) {
					Destroy(foreground);
				}

				if (watermark != null) {
					Destroy(watermark);
				}
            }

			return result;
		}

		/// <summary>
		/// Converts capture values from photo units to render pixels by the ratio of background
		/// height to photoSize.y. A 2048-pixel background over a photo 1024 high doubles them, so
		/// captureSize (300, 400) scaled by 1.5 becomes 900 by 1200 and capturePosition (100, -50)
		/// becomes (200, -100). The z position is then forced to LayerZOffset.
		/// </summary>
		private void NormalizeCaptureLayer(ref GameObject captureLayer, CompositionParameters parameters)
		{
			float cameraHeight = parameters.background.height;
			float photoHeight = parameters.photoSize.y;
			float heightDelta = cameraHeight / photoHeight;
			
			captureLayer.transform.localScale = Vector3.Scale(parameters.captureSize, 
			                                                  parameters.captureScale) * heightDelta;
			captureLayer.transform.localPosition = parameters.capturePosition * heightDelta;
			captureLayer.transform.localPosition = new Vector3(captureLayer.transform.localPosition.x,
			                                                   captureLayer.transform.localPosition.y, LayerZOffset);
			captureLayer.transform.localRotation = parameters.captureRotation;
		}

		/// <summary>
		/// Produces a square of size by size pixels from the middle of the image by adjusting
		/// texture offset and scale rather than the quad.
		/// </summary>
		public Texture2D RenderThumbnail(Texture2D image, int size)
		{
			RenderTexture cameraTexture = new RenderTexture(size, size, 24);
			camera.targetTexture = cameraTexture;
			float aspectRatio = (float)image.width / (float)image.height;

			GameObject thumbnail = GameObject.CreatePrimitive(PrimitiveType.Quad);
			thumbnail.name = "thumbnail";
			thumbnail.renderer.material = new Material(RenderLayerMaterial);
			thumbnail.renderer.material.renderQueue = BackgroundLayerDepth;
			thumbnail.renderer.material.mainTexture = image;
			thumbnail.transform.parent = camera.gameObject.transform;
			thumbnail.transform.position = new Vector3(0f, 0f, LayerZOffset);
			thumbnail.transform.localScale = new Vector3(size, size, 1f);
			thumbnail.layer = LayerMask.NameToLayer(RenderLayerName);
			
			Rect thumbnailRect = new Rect(0f, 0f, 1f, 1f);
			// Crops the longer side: a 1600x1200 image (aspect 1.33) samples 75% of its width
			// starting at 12.5%, a 1200x1600 image the same share of its height, and a square
			// image is used whole.
			if (aspectRatio > 1) {
				thumbnailRect.width = 1f / aspectRatio;
				thumbnailRect.x = (1f - thumbnailRect.width) * 0.5f;
			} else if (aspectRatio < 1) {
				thumbnailRect.height = aspectRatio;
				thumbnailRect.y = (1f - thumbnailRect.height) * 0.5f;
			}
			thumbnail.renderer.material.SetTextureOffset("_MainTex", new Vector2(thumbnailRect.x, thumbnailRect.y));
			thumbnail.renderer.material.SetTextureScale("_MainTex", new Vector2(thumbnailRect.width, thumbnailRect.height));

			camera.orthographicSize = size / 2f;
			// Resets the viewport to the full target so the render covers the whole square.
			camera.rect = new Rect(0f, 0f, 1f, 1f);
			camera.Render();

			Texture2D result = new Texture2D(size, size, TextureFormat.RGB24, false);
			RenderTexture.active = camera.targetTexture;
			result.ReadPixels(new Rect(0f, 0f, camera.targetTexture.width, camera.targetTexture.height), 0, 0);
			RenderTexture.active = null;
			result.Apply();
			camera.targetTexture = null;

			Destroy(thumbnail);
			Destroy(cameraTexture);

			return result;
		}
		
		#endregion
    }
}
