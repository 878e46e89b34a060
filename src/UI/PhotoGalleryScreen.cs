using System.Collections.Generic;
using ValroRa.Data;
using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Model;
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Photo gallery screen listing the available photos.
	/// </summary>
	public class PhotoGalleryScreen : UIView, IPhotoAvailabilityDelegate
	{
		/// <summary>
		/// The container of the photo select buttons.
		/// </summary>
		public RectTransform ButtonContainer;
		
		/// <summary>
		/// The message shown when no photos are found.
		/// </summary>
		public Text MessageText;
		
		/// <summary>
		/// The photo select buttons by photo ID.
		/// </summary>
		readonly Dictionary<string, PhotoSelectButton> _buttons = new Dictionary<string, PhotoSelectButton>();
		
		/// <summary>
		/// Initializes the component and lists the photos that are already available.
		/// </summary>
		void Awake()
		{
			Utility.AssertInspectorPropertyNotNull("ButtonContainer", this.ButtonContainer, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("MessageText", this.MessageText, this.gameObject);
			
			this.MessageText.gameObject.SetActive(false);
			
			Session.Delegate = this;
			
			if(Session.Photos != null)
			{
				Session.FetchPhotoAssets();
			}
		}
		
		/// <summary>
		/// Stops receiving photos.
		/// </summary>
		void OnDestroy()
		{
			if(ReferenceEquals(Session.Delegate, this))
			{
				Session.Delegate = null;
			}
		}
		
		/// <summary>
		/// Adds a button for the photo, once.
		/// </summary>
		/// <param name="photo">The available photo.</param>
		public void OnPhotoAvailable(Photo photo)
		{
			if(_buttons.ContainsKey(photo.ID))
			{
				return;
			}
			
			PhotoSelectButton button = UIController.InstantiateView<PhotoSelectButton>();
			button.transform.parent = this.ButtonContainer;
			button.Photo = photo;
			button.Button.onClick.AddListener(() => OnPhotoSelectButtonPressed(button));
			_buttons.Add(photo.ID, button);
			
			this.MessageText.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Tells the user there are no photos.
		/// </summary>
		public void OnNoPhotosFound()
		{
			this.MessageText.text = Localization.LocalizedString("gallery_no_photos");
			this.MessageText.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Callback when a photo select button is pressed.
		/// </summary>
		/// <param name="button">The pressed button.</param>
		public void OnPhotoSelectButtonPressed(PhotoSelectButton button)
		{
			Session.SetActivePhoto(button.Photo.ID);
			
			PhotoPreviewScreen nextScreen = Session.TransitionToScreen<PhotoPreviewScreen>(this);
			nextScreen.Initialize(false);
		}
	}
}
