/*
 * Defines four callbacks, each taking a CaptureOutput, along with a found webcam device, a started
 * WebCamTexture, a key color, or nothing when capture stops.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Scripting;

namespace DALTETEC.Photobomb.UI
{
    public interface ICaptureOutputDelegate {
        void OnCaptureDeviceFound(CaptureOutput captureOutput, WebCamDevice device);
        void OnCaptureStarted(CaptureOutput captureOutput, WebCamTexture captureTexture);
        void OnSetKeyColor(CaptureOutput captureOutput, Color keyColor);
        void OnCaptureStopped(CaptureOutput captureOutput);
    };
}
