/*
 * Bootstraps the app when its GameObject wakes. It sets frame rate, orientation and localization,
 * registers each screen and control prefab with UIController, and initializes the local and remote
 * data layers and the session. It then starts a photo fetch and opens either the tutorial or the
 * gallery. The order matters because later steps use state set up by earlier ones.
 */
using UnityEngine;

using ValroRa.UI;
using ValroRa.Toolkit;
using ValroRa.Mobile;
using ValroRa.Data;

using DALTETEC.Photobomb.UI;

namespace DALTETEC.Photobomb.Controller
{
	public class AppController : MonoBehaviour 
	{	
		// ----------------------------------------------------------------------
		#region Public Members
		// ----------------------------------------------------------------------
		
		public GameObject UIRoot;

		/// <summary>
		/// Chooses which Remote implementation Data.Remote.Initialize creates.
		/// </summary>
		public Data.Remote.Source RemoteSource = Data.Remote.Source.WebService;

		public bool VerboseDebugOutput;

		/// <summary>
		/// Honored only in the editor; wipes the database, cached assets and PlayerPrefs before
		/// anything is initialized.
		/// </summary>
		public bool ClearLocalState;
					
		#endregion
		
		// ----------------------------------------------------------------------
		#region Unity
		// ----------------------------------------------------------------------
				
		public void Awake()
		{
			Utility.AssertInspectorPropertyNotNull("UIRoot", UIRoot, gameObject);

			Initialize();
		}
		
		
		public void Update()
		{
	
		}

		#endregion
		
		// ----------------------------------------------------------------------
		#region Initialize
		// ----------------------------------------------------------------------
				
		private void Initialize()
		{
			// In the editor the inspector flag decides; on devices verbose logging follows whether
			// the build is a development build.
			bool verboseDebugOutput = (Application.isEditor && VerboseDebugOutput) || (!Application.isEditor && Debug.isDebugBuild);

			if (Application.isEditor && ClearLocalState) {
				Data.Local.Clear();
			}

			Application.targetFrameRate = 60;

			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;
			
			DeviceInfo.Update();

			Localization.Initialize("strings/nl");

			UIController.Initialize(UIRoot);
			UIController.RegisterView<TutorialScreen>("ui/screens/TutorialScreen");
			UIController.RegisterView<PhotoGalleryScreen>("ui/screens/PhotoGalleryScreen");
			UIController.RegisterView<PhotoPreviewScreen>("ui/screens/PhotoPreviewScreen");
			UIController.RegisterView<ColorKeyScreen>("ui/screens/ColorKeyScreen");
			UIController.RegisterView<CompositionScreen>("ui/screens/CompositionScreen");
			UIController.RegisterView<ShareScreen>("ui/screens/ShareScreen");
			UIController.RegisterView<LoadingScreen>("ui/screens/LoadingScreen");
			UIController.RegisterView<PhotoSelectButton>("ui/controls/PhotoSelectButton");
			UIController.RegisterView<CoachMark>("ui/controls/CoachMark");

			Data.Local.Initialize(verboseDebugOutput);
			// Remote.Instance throws until Remote.Initialize has run, so both data layers are set
			// up before the session starts fetching.
			Data.Remote.Initialize(RemoteSource, verboseDebugOutput);

			Session.Initialize(verboseDebugOutput);
			Session.FetchPhotos();

			// The flag reads false until it is stored as 1, so a fresh install or cleared state
			// opens the tutorial.
			if (!Data.Local.Flags.UserCompletedTutorial) {
				Session.TransitionToScreen<TutorialScreen>();
			}
			else {
				Session.TransitionToScreen<PhotoGalleryScreen>();
			}
		}
		#endregion
	}
}
