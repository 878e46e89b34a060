/*
 * Defines the remote photo source as an abstract class with one process-wide instance that
 * Initialize chooses by Source, either a web service or a fixture implementation. Callers reach it
 * through Instance, which throws until Initialize has run.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.Photobomb.Data
{
	public abstract class Remote
	{
		// ------------------------------------------------------------------------
		#region CLASSES
		// ------------------------------------------------------------------------

		public enum Source {
			WebService,
			Fixture
		}

		#endregion

		// ------------------------------------------------------------------------
		#region Members
		// ------------------------------------------------------------------------

		protected static bool _verboseDebugOutput = false;

		#endregion

		// ------------------------------------------------------------------------
		#region Private members
		// ------------------------------------------------------------------------

		private static Remote _instance = null;

		#endregion

		// ------------------------------------------------------------------------
		#region Static members
		// ------------------------------------------------------------------------

		public static Remote Instance {
			get {
				if (_instance == null) {
					throw new Exception("You must initialize Remote with a specific data source before accessing it.");
				}
				return _instance;
			}
		}

		public static void Initialize(Source source, bool verboseDebugOutput) 
		{
			// Each call replaces the current instance; the verbose flag is shared by every
			// implementation.
			_verboseDebugOutput = verboseDebugOutput;

			switch (source) 
			{
			case Source.WebService:
				_instance = new RemoteWebService();
				break;
			case Source.Fixture:
				_instance = new RemoteFixture();
				break;
			// Reached only by a Source value outside the declared members, such as one cast from
			// an integer.
			default:
				throw new NotImplementedException(string.Format("No implementation available for Remote with data source {0}.", source.ToString()));
			}
		}

		#endregion

		// ------------------------------------------------------------------------
		#region Methods
		// ------------------------------------------------------------------------

		public abstract void FetchPhotos(Action<List<Model.Photo>> onSuccess, Action onFailure);

		/// <summary>
		/// Loads the chosen asset of a photo into Local.CachedAssetsPath; both implementations skip
		/// a null handler.
		/// </summary>
		public abstract void DownloadPhotoAsset(Model.Photo photo, Model.Photo.ImageAsset asset, Action onSuccess, Action onFailure = null);
		
		#endregion
	}
}
