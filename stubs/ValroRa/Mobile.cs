// Replaces the ValroRa toolkit's mobile part: the bridge to the native side, its callbacks and memory warnings.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ValroRa.Mobile
{
    public static class NativeBridge
    {
        private static int _lastCallbackID;
        private static readonly Dictionary<string, (Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure)> Callbacks =
            new Dictionary<string, (Action<Dictionary<string, object>>, Action<Dictionary<string, object>>)>();

        public static event Action OnMemoryWarning;

        public static void Initialize()
        {
            Callbacks.Clear();
        }

        /// Keeps the handlers under a new callback ID and hands that ID to the native call.
        public static void RegisterCallback(Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure, Action<string> send)
        {
            var callbackID = (++_lastCallbackID).ToString();
            Callbacks[callbackID] = (onSuccess, onFailure);
            send(callbackID);
        }

        /// The receiving end, called by the native side with a JSON message:
        /// {"callbackID": "1", "success": true, "result": {...}} answers a call once; {"event": "memoryWarning"} warns.
        public static void Receive(string message)
        {
            var json = JObject.Parse(message);
            if ((string)json["event"] == "memoryWarning")
            {
                OnMemoryWarning?.Invoke();
                return;
            }
            var callbackID = (string)json["callbackID"];
            if (callbackID == null || !Callbacks.Remove(callbackID, out var callback))
            {
                Debug.LogWarning("No native callback with ID " + callbackID + ".");
                return;
            }
            var result = json["result"]?.ToObject<Dictionary<string, object>>();
            ((bool)json["success"] ? callback.onSuccess : callback.onFailure)?.Invoke(result);
        }
    }

    public static class DeviceInfo
    {
        /// The toolkit reads the device's model and screen here; a desktop host has nothing more to read.
        public static void Update()
        {
        }
    }
}
