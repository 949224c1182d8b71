// Stand-in for UnityEngine's WWW: real HTTP through HttpClient, started at once; file:// URLs read
// the local file. The GAME_HOSTS setting ("host=127.0.0.1:port,...") sends a listed host to this machine instead.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        byte[] data = new byte[0];
        string errorText;

        public WWW(string url) : this(url, null) { }
        /// <summary>Posts postData (as application/x-www-form-urlencoded, the engine's default) when it is not null.</summary>
        public WWW(string url, byte[] postData)
        {
            running = Task.Run(() => Run(url, postData));
            startFrame = Time.frameCount;
        }

        /// <summary>The request in flight; a later frame that asks isDone of it waits for it up to one frame's time, as frames take real time.</summary>
        readonly Task running;
        readonly int startFrame;

        async Task Run(string address, byte[] postData)
        {
            try
            {
                var uri = new Uri(address);
                if (uri.IsFile) { data = File.ReadAllBytes(uri.LocalPath); return; }
                string mapped = MappedAddress(uri.Host);
                if (mapped != null) uri = new Uri("http://" + mapped + uri.PathAndQuery);
                var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                using (var response = await client.SendAsync(request))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { errorText = e.Message; }
            finally { done = true; }
        }

        static string MappedAddress(string host)
        {
            string setting = Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "";
            foreach (var entry in setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && entry.Substring(0, eq).Trim().Equals(host, StringComparison.OrdinalIgnoreCase)) return entry.Substring(eq + 1).Trim();
            }
            return null;
        }

        public bool isDone { get { if (Time.frameCount == startFrame) return false; if (!done) running.Wait(TimeSpan.FromSeconds(EngineLoop.FrameTime)); return done; } }
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? errorText : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text { get { return done ? Encoding.UTF8.GetString(data) : ""; } }
        /// <summary>The engine frees the request's native buffers; here there are none to free.</summary>
        public void Dispose() { }
    }
}
