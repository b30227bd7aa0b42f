// Stand-in for UnityEngine.WWW (Unity engine): a web request that never leaves this machine. An address whose
// host is not localhost / a loopback address fails at once with "Cannot connect to destination host"; a local
// address gets a real HTTP request (GET, or POST of the form), done when the constructor returns.
// `yield return www` waits while !isDone.
using System;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        const string CannotConnect = "Cannot connect to destination host";

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private byte[] m_Bytes = new byte[0];

        public string error { get; private set; }
        public bool isDone { get; private set; }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            Request(url, form);
            isDone = true;
        }

        /// <summary>The request is over when the constructor returns; nothing is left to release.</summary>
        public void Dispose() { }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(m_Bytes); }
        }

        /// <summary>A new texture of the downloaded image; null after an error or when the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                if (error != null) return null;
                var tex = new Texture2D(2, 2);
                return tex.LoadImage(m_Bytes) ? tex : null;
            }
        }

        static bool IsLocal(Uri uri)
        {
            if (uri.Host == "localhost") return true;
            IPAddress address;
            return IPAddress.TryParse(uri.Host, out address) && IPAddress.IsLoopback(address);
        }

        void Request(string url, WWWForm form)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https") || !IsLocal(uri))
            {
                error = CannotConnect;
                return;
            }
            try
            {
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (form != null)
                    request.Content = form.ToContent();
                using (var response = client.Send(request))
                {
                    m_Bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception)
            {
                // Refused, timed out or broken off: no answer from the host.
                error = CannotConnect;
            }
        }
    }
}
