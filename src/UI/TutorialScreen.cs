using ValroRa.Data;
using ValroRa.UI;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Data;

namespace DALTETEC.Photobomb.UI
{
	/// <summary>
	/// Tutorial screen shown on the first run.
	/// </summary>
	public class TutorialScreen : UIView
	{
		/// <summary>
		/// The coach mark explaining the app.
		/// </summary>
		CoachMark _coachMark;
		
		/// <summary>
		/// Shows the coach mark.
		/// </summary>
		void Start()
		{
			_coachMark = UIController.InstantiateView<CoachMark>();
			UIController.PresentView(_coachMark, UIViewPresentationStyle.Immediate);
			
			_coachMark.Message.text = Localization.LocalizedString("tutorial_message");
			_coachMark.Show(CoachMark.Position.Centered, OnCoachMarkDismissed);
		}
		
		/// <summary>
		/// Callback when the user dismisses the coach mark.
		/// </summary>
		public void OnCoachMarkDismissed()
		{
			Local.Flags.UserCompletedTutorial = true;
			
			UIController.DismissView(_coachMark, UIViewPresentationStyle.Immediate);
			Session.TransitionToScreen<PhotoGalleryScreen>(this);
		}
	}
}
