// Stands in for Unity's WWW: file:// read from disk, http(s) fetched through HttpClient.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task _request;

        public WWW(string url)
        {
            if (url.StartsWith("file://"))
            {
                try
                {
                    bytes = File.ReadAllBytes(url.Substring("file://".Length));
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }
            else
            {
                _request = Fetch(url);
            }
        }

        private async Task Fetch(string url)
        {
            try
            {
                using (var response = await Client.GetAsync(url))
                {
                    if (response.IsSuccessStatusCode) bytes = await response.Content.ReadAsByteArrayAsync();
                    else error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone => _request == null || _request.IsCompleted;
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public int bytesDownloaded => bytes.Length;

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return texture;
            }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
