/*
 * Tests for the Unity input handlers, resource loaders, preloader, resource providers and
 * PlayerPrefs storage, run against a local file server and an on-disk cache. The constructor gives
 * each test its own temp root: it writes the served files, resets EngineHost, points PlayerPrefs
 * at a file under the root, starts a FileServer on a free port and opens a FileStorage cache.
 * Dispose stops the server and deletes the root. Tests advance the engine with EngineHost frames
 * and block on tasks through ResourcesExample.Wait. They check the server's request count to prove
 * retries and cache hits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Example;
using GeneratedCommon;
using GeneratedCommon.Api;
using UnityEngine;
using WelneLio.Input.Unity;
using WelneLio.Loader;
using WelneLio.Loader.Unity;
using WelneLio.Resource.Unity;
using WelneLio.Storage;
using Xunit;

namespace Tests
{
    public class UnityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid in "N" form (32 hex digits) gives
        /// every test a separate folder and cache.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "welnelio-tests-" + Guid.NewGuid().ToString("N"));
        readonly string _served;
        readonly FileServer _server;
        readonly FileStorage _storage;

        public UnityTests()
        {
            _served = Path.Combine(_root, "served");
            ResourcesExample.WriteFiles(_served);
            // Called before any GameObject or PlayerPrefs use, so each test starts from
            // EngineHost's reset state.
            EngineHost.Reset();
            // Keeping prefs under the root means Dispose removes them with everything else.
            PlayerPrefs.FilePath = Path.Combine(_root, "prefs.txt");
            _server = new FileServer(_served, FreePort());
            _storage = new FileStorage(Path.Combine(_root, "cache"));
        }

        public void Dispose()
        {
            _server.Dispose();
            // The recursive delete removes the served files, the cache and the prefs file
            // together.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Binding port 0 makes the OS pick a port, which is read back and released. Besides
        /// feeding the server, it also supplies an address with nothing listening.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Builds resource infos whose URLs point at this test's server.
        /// </summary>
        IResourceInfo[] Infos(params string[] files) => ResourcesExample.ResourceInfos(_server.BaseUrl, files);

        /// <summary>
        /// Asserts that waiting on the task throws, and returns the exception so callers can check
        /// its type. ThrowsAny also accepts derived exception types.
        /// </summary>
        static Exception Fails(Task task) => Assert.ThrowsAny<Exception>(() => ResourcesExample.Wait(task));

        [Fact]
        public void InputHandlersRaiseOnUpdateWhenInputHappenedAndAccepted()
        {
            var accepts = true;
            var key = new KeyHandler(KeyCode.Space, () => accepts);
            var mouse = new MouseButtonHandler(0, () => accepts);
            var pad = new GamePadButtonHandler("Fire1", () => accepts);
            var raised = new List<string>();
            key.KeyUp.Subscribe(_ => raised.Add("key"));
            mouse.MouseUp.Subscribe(_ => raised.Add("mouse"));
            pad.ButtonDown.Subscribe(_ => raised.Add("pad"));
            var go = new GameObject("input");
            foreach (var h in new WelneLio.IUpdatable[] { key, mouse, pad })
                go.AddComponent<ResourcesExample.UpdatableBehaviour>().Target = h;

            // One frame runs before any input is simulated.
            EngineHost.RunFrame();
            EngineHost.PressKey(KeyCode.Space);
            EngineHost.ClickMouseButton(0);
            EngineHost.PressButton("Fire1");
            EngineHost.RunFrames(2);
            // After the simulated input and two frames, each handler has raised its event once, in
            // this order.
            Assert.Equal(new[] { "key", "mouse", "pad" }, raised);

            // With the accept callback now false, a further Space press raises nothing, so the
            // count stays at 3.
            accepts = false;
            EngineHost.PressKey(KeyCode.Space);
            EngineHost.RunFrame();
            Assert.Equal(3, raised.Count);
            key.Dispose();
            Assert.True(key.IsDisposed);
        }

        [Fact]
        public void LoadersDownloadCacheAndDecodeByContentType()
        {
            var infos = Infos("icon.png", "texts.unity3d", "notes.bin");
            // The loader is chosen by content type: the png gets a Texture2DLoader and the unity3d
            // file gets an AssetBundleLoader.
            Assert.IsType<Texture2DLoader>(infos[0].GetLoader(_storage));
            Assert.IsType<AssetBundleLoader>(infos[1].GetLoader(_storage));
            var texture = (Texture2D)ResourcesExample.Wait(infos[0].GetLoader(_storage).LoadAsync());
            Assert.Equal((32, 16), (texture.width, texture.height));
            var bundle = (AssetBundle)ResourcesExample.Wait(infos[1].GetLoader(_storage).LoadAsync());
            Assert.Equal("assets/greeting.txt", bundle.GetAllAssetNames().Single());
            var notes = ResourcesExample.Wait(infos[2].GetBytesLoader(_storage).LoadAsync());
            Assert.Equal(File.ReadAllBytes(Path.Combine(_served, "notes.bin")), notes);
            Assert.True(infos.All(i => i.IsCached(_storage)));
            // A snapshot of the request count; loading notes.bin again must be answered from the
            // cache with no new request.
            var requests = _server.Requests;
            ResourcesExample.Wait(infos[2].GetBytesLoader(_storage).LoadAsync());
            Assert.Equal(requests, _server.Requests);
        }

        [Fact]
        public void DownloadRetriesAnEmptyBodyAndCachesNothing()
        {
            File.WriteAllBytes(Path.Combine(_served, "empty.bin"), new byte[0]);
            var info = Infos("empty.bin")[0];
            Assert.Empty(ResourcesExample.Wait(info.GetBytesLoader(_storage).LoadAsync()));
            // One load of an empty body costs five requests, so an empty response is requested
            // again rather than accepted, and the result is still not cached.
            Assert.Equal(5, _server.Requests);
            Assert.False(info.IsCached(_storage));
        }

        [Fact]
        public void DownloadFailsOnStallNon200AndNoNetwork()
        {
            // This listener accepts connections but nothing ever answers them, so the 200 ms
            // Timeout is what ends the load.
            var stalled = new TcpListener(IPAddress.Loopback, 0);
            stalled.Start();
            try
            {
                var info = new GeneratedCommon.ResourceInfo($"http://127.0.0.1:{((IPEndPoint)stalled.LocalEndpoint).Port}/x", "application/octet-stream", "x");
                Assert.IsType<TimeoutException>(Fails(new WWWLoader(info) { Timeout = TimeSpan.FromMilliseconds(200) }.LoadAsync()));
            }
            finally
            {
                stalled.Stop();
            }
            // An error status for a missing file surfaces as UnknownErrorStatus, and no cache
            // entry is left behind.
            var missing = (HttpClientException)Fails(Infos("missing.bin")[0].GetBytesLoader(_storage).LoadAsync());
            Assert.Equal(HttpClientExceptionType.UnknownErrorStatus, missing.Type);
            Assert.False(_storage.Exists("missing.bin"));
            // FreePort's port has no listener, so the connection fails and is reported as
            // NoNetWork.
            var offline = new GeneratedCommon.ResourceInfo($"http://127.0.0.1:{FreePort()}/x", "application/octet-stream", "x");
            Assert.Equal(HttpClientExceptionType.NoNetWork, ((HttpClientException)Fails(new WWWLoader(offline).LoadAsync())).Type);
        }

        [Fact]
        public void TinyImageAndBadBundleAreRefusedAndTheirCachedCopiesDeleted()
        {
            using (var bitmap = new System.Drawing.Bitmap(8, 8))
                bitmap.Save(Path.Combine(_served, "tiny.png"), System.Drawing.Imaging.ImageFormat.Png);
            // An 8x8 image loads as null, and its cached copy is deleted after five requests.
            Assert.Null(ResourcesExample.Wait(Infos("tiny.png")[0].GetLoader(_storage).LoadAsync()));
            Assert.False(_storage.Exists("tiny.png"));
            Assert.Equal(5, _server.Requests);
            File.WriteAllText(Path.Combine(_served, "bad.unity3d"), "not a bundle");
            Assert.Null(ResourcesExample.Wait(Infos("bad.unity3d")[0].GetLoader(_storage).LoadAsync()));
            Assert.False(_storage.Exists("bad.unity3d"));
            // The request count is cumulative: five more requests for the bad bundle bring it to
            // 10.
            Assert.Equal(10, _server.Requests);
        }

        [Fact]
        public void PreloaderLoadsWhatIsNotCachedWithProgress()
        {
            var infos = Infos("icon.png", "notes.bin");
            var preloader = new AssetBundlePreloader(infos, _storage);
            var progress = new List<float>();
            ResourcesExample.Wait(preloader.PreloadAllAsync(1, null, new SyncProgress(progress.Add)));
            // One progress report per resource: 0.5 after the first of two, 1 after the second.
            Assert.Equal(new[] { 0.5f, 1f }, progress);
            Assert.Equal((2, 2), (preloader.LoadingInfo.Item.Numerator, preloader.LoadingInfo.Item.Denominator));
            // icon.png and notes.bin are now cached, so a preloader over three infos counts only
            // the one uncached resource.
            Assert.Equal(1, new AssetBundlePreloader(Infos("icon.png", "notes.bin", "texts.unity3d"), _storage).LoadingInfo.Item.Denominator);
        }

        [Fact]
        public void PreloaderRetriesThenAsksThenThrows()
        {
            var asked = new List<int>();
            var preloader = new AssetBundlePreloader(Infos("missing.bin"), _storage);
            // The callback receives each retry count and agrees to retry while it is below 2, so
            // it is asked with 1 and then 2 before the preloader gives up.
            var error = Assert.IsType<ResourceLoaderException>(Fails(preloader.PreloadAllAsync(2, a => { asked.Add(a.RetryCount); return Task.FromResult(a.RetryCount < 2); })));
            Assert.IsType<HttpClientException>(error.InnerException);
            Assert.Equal(new[] { 1, 2 }, asked);
            // The failures leave four requests in total on the server.
            Assert.Equal(4, _server.Requests);
            var cts = new CancellationTokenSource();
            cts.Cancel();
            // With an already-cancelled token the preload throws an OperationCanceledException (or
            // a subclass), and notes.bin never reaches the cache.
            Assert.IsAssignableFrom<OperationCanceledException>(Fails(new AssetBundlePreloader(Infos("notes.bin"), _storage).PreloadAllAsync(1, null, cts.Token)));
            Assert.False(_storage.Exists("notes.bin"));
        }

        [Fact]
        public void ProvidersReadResourcesAndBundles()
        {
            Resources.Register("Root/a/text", new TextAsset("alpha"));
            Resources.Register("Root/a/more", new TextAsset("beta"));
            // RootPath "Root" is put before each requested path, which matches the registered
            // keys.
            var resources = new UnityResourcesResourceProvider { RootPath = "Root" };
            // For a missing path the call itself returns null rather than a task, which is why
            // nothing is waited on.
            Assert.Null(resources.LoadAsync<TextAsset>("a/none"));
            Assert.Null(resources.LoadAllAsync<TextAsset>("none"));
            var log = new StringWriter();
            var stdout = Console.Out;
            // stdout is redirected to capture DebugResourceProvider's log lines, and the finally
            // block always restores it.
            Console.SetOut(log);
            try
            {
                Assert.Equal("alpha", ResourcesExample.Wait(new StringResourceProvider(new DebugResourceProvider(resources)).LoadAsync<string>("a/text")));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            // Splitting on '\n' with RemoveEmptyEntries drops the empty piece after the trailing
            // newline.
            Assert.Equal(new[] { "BeginLoad: Path=a/text", "EndLoad: Path=a/text" }, log.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(new[] { "beta", "alpha" }, ResourcesExample.Wait(new StringResourceProvider(resources).LoadAllAsync<string>("a")));
            Assert.Equal(new byte[] { 98, 101, 116, 97 }, ResourcesExample.Wait(new RawDataResourceProvider(resources).LoadAsync<byte[]>("a/more")));

            var info = Infos("texts.unity3d")[0];
            var package = new AssetBundleResourcePackage(info.GetLoader(_storage));
            Assert.Equal("Hello from the bundle", ((TextAsset)ResourcesExample.Wait(package.LoadAsync("greeting", typeof(TextAsset)))).text);
            EngineHost.RunFrames(2);
            // With a null name, the package still returns the bundle's one asset, "greeting".
            Assert.Equal("greeting", ((TextAsset)ResourcesExample.Wait(package.LoadAsync(null, typeof(TextAsset)))).name);
            EngineHost.RunFrames(2);
            Assert.Single(ResourcesExample.Wait(package.LoadAllAsync(typeof(TextAsset))));
            // Three loads through the package cost a single request, so the downloaded bundle is
            // reused.
            Assert.Equal(1, _server.Requests);
        }

        [Fact]
        public void PlayerPrefsStorageKeepsBase64BlobsUnderPrefixedKeys()
        {
            var storage = new PlayerPrefsStorage("save");
            using (var w = storage.OpenFolder("slot").OpenWrite("data"))
            {
                w.Write(new byte[] { 1, 2, 3 }, 0, 3);
                w.Flush();
            }
            // Keys are the prefix, folder and name joined with underscores, and values are Base64:
            // bytes 1,2,3 encode to "AQID".
            Assert.Equal("AQID", PlayerPrefs.GetString("save_slot_data"));
            var folder = storage.OpenFolder("slot");
            // Disposing the writer without Flush still stores the data: byte 4 becomes "BA==".
            using (var w = folder.OpenWrite("unflushed"))
                w.Write(new byte[] { 4 }, 0, 1);
            Assert.Equal("BA==", PlayerPrefs.GetString("save_slot_unflushed"));
            // Opening a missing entry for read does not throw and does not create the key.
            using (folder.OpenRead("missing")) { }
            Assert.False(folder.Exists("missing"));
            Assert.True(folder.Exists("data"));
            folder.Copy("data", "copy", false);
            // With overwrite false, copying onto an existing target throws IOException.
            Assert.Throws<IOException>(() => folder.Copy("data", "copy", false));
            folder.Move("copy", "moved");
            Assert.False(folder.Exists("copy"));
            using (var r = folder.OpenRead("moved"))
                Assert.Equal(3, r.Read(new byte[8], 0, 8));
            folder.Delete("moved");
            Assert.False(PlayerPrefs.HasKey("save_slot_moved"));
            // Moving an entry that no longer exists throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => folder.Move("moved", "again"));
        }

        /// <summary>
        /// Calls the callback at once on the reporting thread. Progress&lt;T&gt; posts to a
        /// captured context instead, and the list might not be filled when Wait returns.
        /// </summary>
        sealed class SyncProgress : IProgress<float>
        {
            readonly Action<float> _report;
            public SyncProgress(Action<float> report) => _report = report;
            public void Report(float value) => _report(value);
        }
    }
}
