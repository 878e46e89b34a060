using System.Globalization;
using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Model;
using DALTETEC.Photobomb.Native;
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Preview of the active photo.
	/// </summary>
	public class PhotoPreviewScreen : UIView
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
		/// The photo image.
		/// </summary>
		public RawImage PhotoImage;
		
		/// <summary>
		/// Description text.
		/// </summary>
		public Text DescriptionText;
		
		/// <summary>
		/// Date text.
		/// </summary>
		public Text DateText;
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		void Awake()
		{
			Utility.AssertInspectorPropertyNotNull("BackButton", this.BackButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("ContinueButton", this.ContinueButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("PhotoImage", this.PhotoImage, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("DescriptionText", this.DescriptionText, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("DateText", this.DateText, this.gameObject);
		}
		
		/// <summary>
		/// Shows the active photo.
		/// </summary>
		/// <param name="returningFromColorKey">Whether the user comes back from the color key screen.</param>
		public void Initialize(bool returningFromColorKey)
		{
			Photo photo = Session.ActivePhoto;
			
			this.DescriptionText.text = photo.Description.ToUpper();
			this.DateText.text = string.Empty + System.DateTime.ParseExact(photo.Date, "d-M-yyyy", CultureInfo.InvariantCulture).Year;
			
			Session.GetLocalPhotoAsset(photo, Photo.ImageAsset.BaseImage, (Texture2D texture) =>
			{
				this.PhotoImage.texture = texture;
			});
			
			if(!returningFromColorKey)
			{
				NativePlatform.Instance.GATrackPageview(photo.TrackingID);
			}
		}
		
		/// <summary>
		/// Callback when the back button is pressed.
		/// </summary>
		public void OnBackButtonPressed()
		{
			Session.TransitionToScreen<PhotoGalleryScreen>(this);
		}
		
		/// <summary>
		/// Callback when the continue button is pressed.
		/// </summary>
		public void OnContinueButtonPressed()
		{
			Session.TransitionToScreen<ColorKeyScreen>(this);
		}
	}
}
