/*
 * Data record for one catalogue photo: text fields, flags, and the base and mask image paths,
 * whose file names key the local cache. TrackingID URL-escapes Description and turns each '+' (an
 * encoded space) into '-', so "Old pier" becomes "Old-pier".
 */
using System;
using UnityEngine;

namespace DALTETEC.Photobomb.Model
{
    public class Photo
    {
        public delegate void PhotoAssetDownloadedEvent();
        public enum ImageAsset { BaseImage, MaskImage };

        public PhotoAssetDownloadedEvent OnBaseImageDownloaded;
        public PhotoAssetDownloadedEvent OnMaskImageDownloaded;

        public string ID;
        public string Description;
        public string Date;
        public bool IsBlackAndWhite;
        public string BaseImagePath;
        public string MaskImagePath;
        public bool IsLandscape;

        public string TrackingID
        {
            get
            {
                return WWW.EscapeURL(Description).Replace("+", "-");
            }
        }
    }
}
