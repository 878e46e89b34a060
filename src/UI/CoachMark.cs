using ValroRa.UI;
using UnityEngine;
using UnityEngine.UI;


namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Coach mark.
	/// </summary>
	public class CoachMark : UIView
	{
		/// <summary>
		/// The background element.
		/// </summary>
		public Image Background;
		
		/// <summary>
		/// The popup container.
		/// </summary>
		public CanvasGroup Popup;
		
		/// <summary>
		/// The message.
		/// </summary>
		public Text Message;
		
		/// <summary>
		/// The icon.
		/// </summary>
		public Image Icon;
		
		/// <summary>
		/// Coach mark position.
		/// </summary>
		public enum Position
		{
			/// <summary>
			/// Position near the top of the view.
			/// </summary>
			Top,
			
			/// <summary>
			/// Position near the bottom of the view.
			/// </summary>
			Bottom,			
			
			/// <summary>
			/// Position near the center of the view.
			/// </summary>
			Centered
		};
		
		/// <summary>
		/// Gets or sets the background alpha.
		/// </summary>
		/// <value>The background alpha.</value>
		public float BackgroundAlpha
		{
			// This is write-only. It sets a black overlay whose alpha runs from 0 (clear) to 1
			// (opaque).
			set 
			{
				this.Background.color = new Color(0.0f, 0.0f, 0.0f, value);
			}
		}		
		
		/// <summary>
		/// The callback to execute upon user dismissal.
		/// </summary>
		System.Action _onDismissedCallback;
		
		/// <summary>
		/// Initializes the component
		/// </summary>
		void Awake ()
		{
			Utility.AssertInspectorPropertyNotNull("Background", this.Background, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("Message", this.Message, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("Icon", this.Icon, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("Popup", this.Popup, this.gameObject);
		}
		
		/// <summary>
		/// Updates the component.
		/// </summary>
		void Update()
		{
			// Any primary click dismisses the mark while a callback is set. The component then
			// disables itself, so Update stops until it is re-enabled.
			if(Input.GetMouseButtonDown(0) && _onDismissedCallback != null)
			{
				_onDismissedCallback();
				this.enabled = false;				
			}			
		}
		
		/// <summary>
		/// Shows the coach mark message.
		/// </summary>
		/// <param name="position">Coach mark position</param>
		/// <param name="onDismissed">Called when the mark is dismissed by the user</param>
		public void Show(Position position, System.Action onDismissed = null)
		{
			// Only the callback is stored; position is not used here. With a null callback, a
			// click never dismisses the mark.
			_onDismissedCallback = onDismissed;
		}
		
		/// <summary>
		/// Hides the coach mark message.
		/// </summary>
		public void Hide()
		{
			// With no callback, Update no longer dismisses the mark.
			_onDismissedCallback = null;
		}
	}
}
