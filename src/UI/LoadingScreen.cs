using ValroRa.Data;
using ValroRa.UI;
using DALTETEC.Photobomb.Effects;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Loading screen shown while the composition is made.
	/// </summary>
	public class LoadingScreen : UIView
	{
		/// <summary>
		/// The message.
		/// </summary>
		public Text MessageText;
		
		/// <summary>
		/// The spinning icon.
		/// </summary>
		public Spiral Spinner;
		
		/// <summary>
		/// The pulsing glow behind the icon.
		/// </summary>
		public PulseAlpha Glow;
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		void Awake()
		{
			Utility.AssertInspectorPropertyNotNull("MessageText", this.MessageText, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("Spinner", this.Spinner, this.gameObject);
			Utility.AssertInspectorPropertyNotNull("Glow", this.Glow, this.gameObject);
			
			this.MessageText.text = Localization.LocalizedString("loading_message");
		}
	}
}
