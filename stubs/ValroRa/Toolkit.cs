// Replaces the ValroRa toolkit's general part: a coroutine worker and web requests through WWW.
// Setting: the environment variable PHOTOBOMB_ORIGIN (e.g. http://127.0.0.1:8123), when set, takes the place of
// each request's scheme and host.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace ValroRa.Toolkit
{
    public enum URLProtocol
    {
        HTTP,
        HTTPS
    }

    /// A hidden behaviour that runs coroutines for code that has none, for the whole run.
    public class CoroutineWorker : MonoBehaviour
    {
        private static CoroutineWorker _instance;

        public static Coroutine Run(IEnumerator routine)
        {
            if (_instance == null)
            {
                _instance = new GameObject("CoroutineWorker").AddComponent<CoroutineWorker>();
            }
            return _instance.StartCoroutine(routine);
        }
    }

    public static class WebRequest
    {
        public static void Get(URLProtocol protocol, string url, Action<WWW> onSuccess, Action<string> onError)
        {
            CoroutineWorker.Run(Request(protocol, url, null, onSuccess, onError));
        }

        /// Downloads the URL into the file at path.
        public static void Download(URLProtocol protocol, string url, string path, Action<WWW> onSuccess, Action<string> onError)
        {
            CoroutineWorker.Run(Request(protocol, url, path, onSuccess, onError));
        }

        private static IEnumerator Request(URLProtocol protocol, string url, string path, Action<WWW> onSuccess, Action<string> onError)
        {
            var request = new WWW(Address(protocol, url));
            yield return request;
            if (!string.IsNullOrEmpty(request.error))
            {
                onError?.Invoke(request.error);
                yield break;
            }
            if (path != null)
            {
                File.WriteAllBytes(path, request.bytes);
            }
            onSuccess?.Invoke(request);
        }

        private static string Address(URLProtocol protocol, string url)
        {
            var origin = Environment.GetEnvironmentVariable("PHOTOBOMB_ORIGIN");
            if (string.IsNullOrEmpty(origin))
            {
                return (protocol == URLProtocol.HTTPS ? "https://" : "http://") + url;
            }
            var slash = url.IndexOf('/');
            return origin.TrimEnd('/') + (slash < 0 ? "/" : url.Substring(slash));
        }
    }
}
