/*
 * Pressing R or T renders the assigned textures through an orthographic camera into an off-screen
 * render texture and saves the result as a PNG under the project data folder. Each render method
 * builds temporary textured quads as children of the camera on the "Render" layer and scales them
 * to pixel size. It then sizes the camera so one world unit covers one pixel, renders once, reads
 * the pixels back into a Texture2D and destroys the quads.
 */
using UnityEngine;
using System.IO;

public class RenderTest : MonoBehaviour
{
	public Camera RenderCamera;
	public Material RenderLayerMaterial;	
	public Texture2D Background;
	public Texture2D Foreground;
	public float ForegroundScale;
	public Vector2 ForegroundPositionOffset;
	
	/// <summary>
	/// Render queue values; the higher one draws later, so the foreground quad is drawn over the
	/// background.
	/// </summary>
	static readonly int BackgroundLayerDepth = 1000;
	static readonly int ForegroundLayerDepth = 3000;
	
	void Update ()
	{
		if(Input.GetKeyDown (KeyCode.R))
		{			
			Texture2D composition = RenderComposition(Background, Foreground);
			byte[] bytes = composition.EncodeToPNG();
			// File.WriteAllBytes throws if the content/test folder does not exist under the data
			// path.
			string path = Path.Combine(Application.dataPath, "content/test/composition.png");			
			File.WriteAllBytes(path, bytes);
			Debug.Log("Rendered composition.");			
		}
		
		if(Input.GetKeyDown (KeyCode.T))
		{			
			Texture2D thumbnail = RenderThumbnail(Background, 256);
			byte[] bytes = thumbnail.EncodeToPNG();
			string path = Path.Combine(Application.dataPath, "content/test/thumbnail.png");			
			File.WriteAllBytes(path, bytes);
			Debug.Log("Rendered thumbnail.");			
		}
	}
	
	Texture2D RenderComposition(Texture2D background, Texture2D foreground)
	{
		RenderTexture targetTexture = new RenderTexture(Background.width, Background.height, 24);
		RenderCamera.targetTexture = targetTexture;
		float compRatio = (float)Background.width / (float)Background.height;
		
		GameObject bg = GameObject.CreatePrimitive(PrimitiveType.Quad);
		bg.name = "background";
		bg.renderer.material = new Material(RenderLayerMaterial);
		bg.renderer.material.renderQueue = BackgroundLayerDepth;
		bg.renderer.material.mainTexture = background;
		bg.transform.parent = RenderCamera.gameObject.transform;
		bg.transform.position = new Vector3(0.0f, 0.0f, 10.0f);
		// A Unity quad is one unit square, so scaling by the pixel size makes one unit match one
		// pixel of the texture.
		bg.transform.localScale = new Vector3(background.width, background.height, 1.0f);
		bg.layer = LayerMask.NameToLayer("Render");
		
		GameObject fg = GameObject.CreatePrimitive(PrimitiveType.Quad);
		fg.name = "foreground";
		fg.renderer.material = new Material(RenderLayerMaterial);
		fg.renderer.material.renderQueue = ForegroundLayerDepth;
		fg.renderer.material.mainTexture = foreground;
		fg.transform.parent = RenderCamera.gameObject.transform;
		fg.transform.position = new Vector3(0.0f, 0.0f, 10.0f);
		fg.transform.localScale = new Vector3(foreground.width, foreground.height, 1.0f);
		fg.layer = LayerMask.NameToLayer("Render");
		
		// Orthographic size is half the visible height, so a 1080-pixel-tall background gives 540
		// and its 1080-unit quad exactly fills the view vertically.
		RenderCamera.orthographicSize = Background.height / 2.0f;
		RenderCamera.rect = new Rect(0.0f, 0.0f, compRatio, 1.0f);
		RenderCamera.Render();
		
		Texture2D image = new Texture2D(Background.width, Background.height, TextureFormat.RGB24, false);
		// ReadPixels copies from whichever render texture is active, so the target is made active
		// only for the read and then cleared.
		RenderTexture.active = RenderCamera.targetTexture;
		image.ReadPixels(new Rect(0.0f, 0.0f, RenderCamera.targetTexture.width, RenderCamera.targetTexture.height), 0, 0);
		RenderTexture.active = null;
		// Apply uploads the read pixels so the texture can be encoded or drawn.
		image.Apply();
    	
		Destroy(bg);
		Destroy(fg);        
    	return image;
	}
	
	Texture2D RenderThumbnail(Texture2D image, int size)
	{
		RenderTexture targetTexture = new RenderTexture(size, size, 24);
		RenderCamera.targetTexture = targetTexture;
		float compRatio = (float)image.width / (float)image.height;
		
		GameObject iconLayer = GameObject.CreatePrimitive(PrimitiveType.Quad);
		iconLayer.name = "thumbnail";
		iconLayer.renderer.material = new Material(RenderLayerMaterial);
		iconLayer.renderer.material.renderQueue = BackgroundLayerDepth;
		iconLayer.renderer.material.mainTexture = image;
		iconLayer.transform.parent = RenderCamera.gameObject.transform;
		iconLayer.transform.position = new Vector3(0.0f, 0.0f, 10.0f);
		iconLayer.transform.localScale = new Vector3(size, size, 1.0f);
		iconLayer.layer = LayerMask.NameToLayer("Render");
		
		// Crops the texture to a centered square: 1920x1080 gives ratio 1.778, width 0.5625 and x
		// 0.21875; 1080x1920 gives height 0.5625 and y 0.21875.
		Rect uvRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		if(compRatio > 1.0f)
		{
			uvRect.width = 1.0f / compRatio;
			uvRect.x = (1.0f - uvRect.width) * 0.5f;			
		}
		else if(compRatio < 1.0f)
		{
			uvRect.height = compRatio;
			uvRect.y = (1.0f - uvRect.height) * 0.5f;
		}
		
		// The crop is applied through the material's main texture offset and scale.
		iconLayer.renderer.material.SetTextureOffset("_MainTex", new Vector2(uvRect.x, uvRect.y));
		iconLayer.renderer.material.SetTextureScale("_MainTex", new Vector2(uvRect.width, uvRect.height));
		
		// Half the square size makes the size-unit quad fill the square target exactly.
		RenderCamera.orthographicSize = size / 2.0f;
		RenderCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		RenderCamera.Render();
		
		Texture2D result = new Texture2D(size, size, TextureFormat.RGB24, false);
		RenderTexture.active = RenderCamera.targetTexture;
		result.ReadPixels(new Rect(0.0f, 0.0f, RenderCamera.targetTexture.width, RenderCamera.targetTexture.height), 0, 0);
		RenderTexture.active = null;
		result.Apply();
    	
		Destroy(iconLayer);
		
    	return result;
	}
}
