// Stand-in for the game's master server (the other end of GeneratedCommon.Api's InitApi); not the real thing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MasterServer
{
    /// <summary>
    /// Serves the masters of a folder of `{name}.json` files on http://127.0.0.1:{port}/:
    /// POST master/version answers {"MasterVersion":{"Version":...}}, a hash of the files;
    /// POST master/data with {"Names":[...]} answers {"Masters":{name: file text, ...}}.
    /// </summary>
    public sealed class MasterDataServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <summary>
        /// The path of each request served, in order.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public Uri BaseUrl { get; }

        public MasterDataServer(string folder, int port)
        {
            _folder = folder;
            BaseUrl = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(BaseUrl.ToString());
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Dispose closed the listener.
                    return;
                }
                Serve(context);
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            Requests.Enqueue(path);
            int status = 200;
            object body;
            try
            {
                string request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = reader.ReadToEnd();
                }
                switch (path)
                {
                    case "master/version":
                        body = new { MasterVersion = new { Version = GetVersion() } };
                        break;
                    case "master/data":
                        var names = JObject.Parse(request)["Names"].ToObject<string[]>();
                        body = new { Masters = names.ToDictionary(x => x, x => File.ReadAllText(GetFile(x), Encoding.UTF8)) };
                        break;
                    default:
                        status = 404;
                        body = new { Error = "no such api: " + path };
                        break;
                }
            }
            catch (Exception e)
            {
                status = 400;
                body = new { Error = e.Message };
            }

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string GetFile(string name)
        {
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
            {
                throw new ArgumentException("bad master name: " + name);
            }
            var file = Path.Combine(_folder, name + ".json");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("no master " + name);
            }
            return file;
        }

        /// <summary>
        /// A hash of the files' names and contents: it changes when any master file does.
        /// </summary>
        private string GetVersion()
        {
            using (var sha = SHA1.Create())
            {
                foreach (var file in Directory.GetFiles(_folder, "*.json").OrderBy(x => x, StringComparer.Ordinal))
                {
                    var name = Encoding.UTF8.GetBytes(Path.GetFileName(file));
                    sha.TransformBlock(name, 0, name.Length, null, 0);
                    var content = File.ReadAllBytes(file);
                    sha.TransformBlock(content, 0, content.Length, null, 0);
                }
                sha.TransformFinalBlock(new byte[0], 0, 0);
                return BitConverter.ToString(sha.Hash, 0, 6).Replace("-", "").ToLowerInvariant();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
