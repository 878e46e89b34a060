/*
 * Fallback platform for anything other than Android: tracking calls do nothing, saving to the
 * gallery reports success with null data without writing anything, and sharing reports failure
 * with null data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Photobomb.Native
{
    public class NativeDesktop : NativePlatform
    {
        protected override void Setup()
        {
        }

        public override void GATrackPageview(string page)
        {
        }

        /// <summary>
        /// This default of 1 applies only through a NativeDesktop-typed reference; calls through
        /// NativePlatform use the base declaration's default.
        /// </summary>
        public override void GATrackEvent(string category, string action, string label, int value = 1)
        {
        }

        public override void SaveImageToSystemPhotoGallery(string path, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure)
        {
            if (onSuccess != null)
            {
                onSuccess(null);
            }
        }

        public override void ShareImageToSocialNetworks(string path, string facebookText, string twitterText, string sharePrompt, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure)
        {
            if (onFailure != null)
            {
                onFailure(null);
            }
        }
    }
}
