/*
 * Abstract set of platform services (tracking, gallery save, social share) behind a lazily created
 * singleton. The first read of Instance calls Initialize, which sets up the native bridge, picks
 * NativeAndroid on Android and NativeDesktop everywhere else, and then runs its Setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Photobomb.Native
{
    public abstract class NativePlatform
    {
        private static NativePlatform _instance = null;
        public static NativePlatform Instance
        {
            get
            {
                if (_instance == null)
                {
                    Initialize();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Calling this directly again replaces the current instance and initializes the bridge
        /// again.
        /// </summary>
        public static void Initialize()
        {
            ValroRa.Mobile.NativeBridge.Initialize();

            _instance = Application.platform == RuntimePlatform.Android ? new NativeAndroid() : new NativeDesktop();

            _instance.Setup();
        }

        protected abstract void Setup();
        public abstract void GATrackPageview(string page);
        public abstract void GATrackEvent(string category, string action, string label, int value = 1);
        public abstract void SaveImageToSystemPhotoGallery(string path, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure);
        public abstract void ShareImageToSocialNetworks(string path, string facebookText, string twitterText, string sharePrompt, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure);
    }
}
