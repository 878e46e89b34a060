/*
 * Android implementation of NativePlatform that forwards each call to a method of the same name on
 * the current Unity activity. Setup must run before any call, since it fetches that activity
 * object. Gallery saving and sharing first register the success and failure handlers with the
 * native bridge, which hands back a callback ID; that ID goes to the activity method so its later
 * reply can be routed to the right handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Photobomb.Native
{
    public class NativeAndroid : NativePlatform
    {
        private AndroidJavaClass _androidActivityClass;
        private AndroidJavaObject _androidActivity;

        protected override void Setup()
        {
            _androidActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            _androidActivity = _androidActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
        }

        /// <summary>
        /// Fails at runtime if the activity has no method with this name and parameter types.
        /// </summary>
        public override void GATrackPageview(string page)
        {
            _androidActivity.Call("GATrackPageview", page);
        }

        public override void GATrackEvent(string category, string action, string label, int value)
        {
            _androidActivity.Call("GATrackEvent", category, action, label, value);
        }

        public override void SaveImageToSystemPhotoGallery(string path, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure)
        {
            ValroRa.Mobile.NativeBridge.RegisterCallback(onSuccess, onFailure, (callbackID) =>
            {
                _androidActivity.Call("SaveImageToSystemPhotoGallery", callbackID, path);
            });
        }

        public override void ShareImageToSocialNetworks(string path, string facebookText, string twitterText, string sharePrompt, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure)
        {
            ValroRa.Mobile.NativeBridge.RegisterCallback(onSuccess, onFailure, (callbackID) =>
            {
                _androidActivity.Call("ShareImageToSocialNetworks", callbackID, path, facebookText, twitterText, sharePrompt);
            });
        }
    }
}
