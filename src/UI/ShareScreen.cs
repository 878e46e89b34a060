using System.IO;
using ValroRa.Data;
using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Data;
using DALTETEC.Photobomb.Native;
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Share screen saving or sharing the rendered composition.
	/// </summary>
	public class ShareScreen : UIView
	{
		/// <summary>
		/// The composition image.
		/// </summary>
		public RawImage CompositionImage;
		
		/// <summary>
		/// The message telling the outcome of save or share.
		/// </summary>
		public Text MessageText;
		
		/// <summary>
		/// The back button.
		/// </summary>
		public Button BackButton;
		
		/// <summary>
		/// The save button.
		/// </summary>
		public Button SaveButton;
		
		/// <summary>
		/// The share button.
		/// </summary>
		public Button ShareButton;
		
		/// <summary>
		/// The path of the composition's PNG file.
		/// </summary>
		string _compositionPath;
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		void Awake()
		{
			Utility.AssertInspectorPropertyNotNull("CompositionImage", this.CompositionImage, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("MessageText", this.MessageText, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("BackButton", this.BackButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("SaveButton", this.SaveButton, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("ShareButton", this.ShareButton, this.gameObject);
		}
		
		/// <summary>
		/// Shows the composition and writes it as PNG to the temporary folder.
		/// </summary>
		/// <param name="composition">The rendered composition.</param>
		public void Initialize(Texture2D composition)
		{
			this.CompositionImage.texture = composition;
			
			_compositionPath = Path.Combine(Local.TemporaryPath, "composition.png");
			File.WriteAllBytes(_compositionPath, composition.EncodeToPNG());
		}
		
		/// <summary>
		/// Callback when the save button is pressed.
		/// </summary>
		public void OnSaveButtonPressed()
		{
			NativePlatform.Instance.SaveImageToSystemPhotoGallery(_compositionPath,
				(result) => ShowOutcome("save", true),
				(result) => ShowOutcome("save", false));
		}
		
		/// <summary>
		/// Callback when the share button is pressed.
		/// </summary>
		public void OnShareButtonPressed()
		{
			NativePlatform.Instance.ShareImageToSocialNetworks(_compositionPath,
				Localization.LocalizedString("share_facebook_text"),
				Localization.LocalizedString("share_twitter_text"),
				Localization.LocalizedString("share_prompt"),
				(result) => ShowOutcome("share", true),
				(result) => ShowOutcome("share", false));
		}
		
		/// <summary>
		/// Callback when the back button is pressed.
		/// </summary>
		public void OnBackButtonPressed()
		{
			Session.TransitionToScreen<PhotoGalleryScreen>(this);
		}
		
		/// <summary>
		/// Shows and tracks the outcome of save or share.
		/// </summary>
		/// <param name="action">save or share.</param>
		/// <param name="succeeded">Whether it succeeded.</param>
		void ShowOutcome(string action, bool succeeded)
		{
			string outcome = succeeded ? "success" : "failure";
			
			this.MessageText.text = Localization.LocalizedString(action + "_" + outcome);
			NativePlatform.Instance.GATrackEvent(Session.ActivePhoto.TrackingID, action, outcome);
		}
	}
}
