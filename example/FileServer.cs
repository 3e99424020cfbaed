/*
 * Runs an HttpListener on a background thread that answers each request with a file from the
 * folder, or with 404. The constructor starts both the listener and the thread. Dispose closes the
 * listener, which makes the thread's blocking GetContext throw and so ends the loop. Requests
 * counts every request taken, 404s included, and is safe to read from other threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Example
{
    /// <summary>
    /// The host's part: serves the files of a folder over HTTP on 127.0.0.1 (GET only; 404 for a missing file).
    /// </summary>
    public sealed class FileServer : IDisposable
    {
        /// <summary>
        /// Lookup ignores case; any other extension gets application/octet-stream.
        /// </summary>
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".png"] = "image/png",
            [".unity3d"] = "application/vnd.unity",
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly Thread _thread;
        /// <summary>
        /// Incremented with Interlocked on the server thread and read with Volatile.Read from other
        /// threads.
        /// </summary>
        private int _requests;

        public FileServer(string folder, int port)
        {
            // Made absolute once, so the prefix check in Serve compares two absolute paths.
            _folder = Path.GetFullPath(folder);
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // A background thread does not keep the process alive if Dispose is never called.
            _thread = new Thread(Serve) { IsBackground = true, Name = "FileServer" };
            _thread.Start();
        }

        public string BaseUrl { get; }

        /// <summary>Requests answered so far.</summary>
        public int Requests => Volatile.Read(ref _requests);

        public static string ContentTypeOf(string file)
            => ContentTypes.TryGetValue(Path.GetExtension(file), out var type) ? type : "application/octet-stream";

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // GetContext throws these once the listener is closed, so they end the thread
                    // quietly.
                    return;
                }
                Interlocked.Increment(ref _requests);
                using (var response = context.Response)
                {
                    var name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                    // For "a/../../x" the resolved path leaves _folder, fails the prefix test and
                    // gets 404; the trailing separator also stops a sibling folder whose name only
                    // starts with the folder's name.
                    var file = Path.GetFullPath(Path.Combine(_folder, name));
                    if (!file.StartsWith(_folder + Path.DirectorySeparatorChar) || !File.Exists(file))
                    {
                        response.StatusCode = 404;
                        // continue leaves the using block, so the response is closed with the 404
                        // status.
                        continue;
                    }
                    var bytes = File.ReadAllBytes(file);
                    response.ContentType = ContentTypeOf(file);
                    response.ContentLength64 = bytes.Length;
                    try
                    {
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception e) when (e is HttpListenerException || e is IOException)
                    {
                        // The client went away.
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
            // Waits at most five seconds for the thread to return.
            _thread.Join(TimeSpan.FromSeconds(5));
        }
    }
}
