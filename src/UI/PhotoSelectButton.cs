using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Model;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Photo select button.
	/// </summary>
	public class PhotoSelectButton : UIView
	{
		/// <summary>
		/// Thumbnail image.
		/// </summary>
		public RawImage ThumbnailImage;
		
		/// <summary>
		/// Description text.
		/// </summary>
		public Text DescriptionText;
		
		/// <summary>
		/// Date text.
		/// </summary>
		public Text DateText;
		
		/// <summary>
		/// The button.
		/// </summary>
		public Button Button;
		
		/// <summary>
		/// The photo associated with this button.
		/// </summary>
		Photo _photo;
		
		/// <summary>
		/// Gets or sets the photo.
		/// </summary>
		/// <value>The photo.</value>
		public Photo Photo 
		{ 
			get
			{
				return _photo;
			}
			set
			{
				_photo = value;				
				
				this.DescriptionText.text = _photo.Description.ToUpper();
				
				// Date must be day-month-year with dashes, such as "7-3-1998" or "07-03-1998". Any
				// other form makes ParseExact throw a FormatException. Only the year is shown.
				System.DateTime convertedDate = System.DateTime.ParseExact(_photo.Date, "d-M-yyyy", System.Globalization.CultureInfo.InvariantCulture);				
				this.DateText.text = string.Empty + convertedDate.Year;				
				
				// The thumbnail stays hidden until SetThumbnailTexture receives a non-null
				// texture.
				this.ThumbnailImage.gameObject.SetActive(false);
				Session.GetLocalPhotoAsset(_photo, Photo.ImageAsset.BaseImage, (Texture2D texture) =>
				{
					SetThumbnailTexture(texture);
				}, null);
			} 
		}
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		void Awake ()
		{
			Utility.AssertInspectorPropertyNotNull("ThumbnailImage", this.ThumbnailImage, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("Button", this.Button, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("DescriptionText", this.DescriptionText, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("DateText", this.DateText, this.gameObject);
		}
		
		/// <summary>
		/// Sets the thumbnail image.
		/// </summary>
		/// <param name="texture">Texture.</param>
		void SetThumbnailTexture(Texture2D texture)
		{
			if(this.ThumbnailImage == null || texture == null)
			{
				return;
			}
			
			this.ThumbnailImage.texture = texture;
			// This center-crops the texture to a square. An 800x600 texture has ratio 1.333, so
			// the width is 0.75 and x is 0.125.
			Rect uvRect = this.ThumbnailImage.uvRect;
			
			float imageRatio = (float)this.ThumbnailImage.texture.width / (float)this.ThumbnailImage.texture.height;
			
			if(imageRatio > 1.0f)
			{
				uvRect.width = 1.0f / imageRatio;
				uvRect.x = (1.0f - uvRect.width) * 0.5f;
			}
			else if(imageRatio < 1.0f)
			{
				uvRect.height = imageRatio;
				uvRect.y = (1.0f - uvRect.height) * 0.5f;
			}
			
			this.ThumbnailImage.uvRect = uvRect;
			
			this.ThumbnailImage.gameObject.SetActive(true);
		}
	}
}
