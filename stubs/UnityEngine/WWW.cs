// Stand-in for Unity's engine (WWW); not the real thing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A real HTTP GET started at construction, on a background task; poll isDone. responseHeaders holds
    /// "STATUS" (the status line) and the headers in upper case once a response came, and is empty after a
    /// connection failure; error is null for a 2xx response.
    /// </summary>
    public class WWW
    {
        private static int s_InFlight;

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private volatile bool m_Done;
        private long m_Received;
        private long m_Length = -1;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;

        /// <summary>
        /// This stub has no Dispose, no text property and can't be yielded from a coroutine, and
        /// nothing stops the download task once started; Unity's WWW can be disposed to abort,
        /// exposes text and can be yielded to wait for completion.
        /// </summary>
        public WWW(string url)
        {
            this.url = url;
            Interlocked.Increment(ref s_InFlight);
            Task.Run(() => Download());
        }

        internal static bool AnyInFlight => Volatile.Read(ref s_InFlight) > 0;

        public string url { get; }

        public bool isDone => m_Done;

        /// <summary>Fraction of the body received (from Content-Length; 0 while unknown), 1 when done.</summary>
        public float progress
        {
            get
            {
                if (m_Done) return 1f;
                var length = Interlocked.Read(ref m_Length);
                if (length <= 0) return 0f;
                return Math.Min(1f, (float)Interlocked.Read(ref m_Received) / length);
            }
        }

        public byte[] bytes
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Done ? m_Bytes : new byte[0];
                }
            }
        }

        public string error
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Error;
                }
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                lock (m_Lock)
                {
                    return new Dictionary<string, string>(m_Headers);
                }
            }
        }

        private void Download()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
                {
                    response = errorResponse;
                }

                using (response)
                {
                    var code = (int)response.StatusCode;
                    lock (m_Lock)
                    {
                        m_Headers["STATUS"] = $"HTTP/{response.ProtocolVersion.Major}.{response.ProtocolVersion.Minor} {code} {response.StatusDescription}";
                        foreach (var key in response.Headers.AllKeys)
                        {
                            m_Headers[key.ToUpperInvariant()] = response.Headers[key];
                        }
                    }
                    Interlocked.Exchange(ref m_Length, response.ContentLength);

                    using (var stream = response.GetResponseStream())
                    using (var memory = new MemoryStream())
                    {
                        var buffer = new byte[16 * 1024];
                        int read;
                        while (stream != null && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memory.Write(buffer, 0, read);
                            Interlocked.Add(ref m_Received, read);
                        }
                        lock (m_Lock)
                        {
                            m_Bytes = memory.ToArray();
                            if (code < 200 || code >= 300) m_Error = $"{code} {response.StatusDescription}";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lock (m_Lock)
                {
                    if (!m_Headers.ContainsKey("STATUS")) m_Headers.Clear();
                    m_Error = e.Message;
                }
            }
            finally
            {
                m_Done = true;
                Interlocked.Decrement(ref s_InFlight);
            }
        }
    }
}
