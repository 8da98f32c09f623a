// Stand-in for the Unity engine (UnityEngine): WWW. A real HTTP GET through a shared HttpClient (default
// proxy, so http_proxy is honoured), started on a Task that EngineHost tracks; `yield return www` waits
// until it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable, IPendingYield
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;

        public string url { get; }
        // Empty until done and on an error.
        public byte[] bytes { get; private set; } = new byte[0];
        // null on success; "404 Not Found" for a non-2xx answer; the exception message on a failure.
        public string error { get; private set; }
        public bool isDone => done;
        bool IPendingYield.IsDone => done;

        public WWW(string url)
        {
            this.url = url;
            EngineHost.TrackRequest(Task.Run(Fetch));
        }

        async Task Fetch()
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode) bytes = await response.Content.ReadAsByteArrayAsync();
                else error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
            done = true;
        }

        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadImage(bytes);

        public void Dispose() { }
    }
}
