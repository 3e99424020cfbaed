/*
 * Builds a temporary root holding the served folder, a cache folder and a PlayerPrefs file, serves
 * the folder, and then runs the asynchronous walk-through in RunAsync from the synchronous Run.
 * Wait connects the two by running engine frames until the task completes. Loads, the simulated
 * key press and the PlayerPrefs round trip therefore progress only as those frames run. The root
 * is removed afterwards whether the walk-through succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GeneratedCommon;
using UnityEngine;
using WelneLio;
using WelneLio.Input.Unity;
using WelneLio.Loader;
using WelneLio.Loader.Unity;
using WelneLio.Resource.Unity;
using WelneLio.Storage;

namespace Example
{
    /// <summary>
    /// `resources [--port PORT]`: serves a folder over HTTP, preloads its files into a file storage and
    /// loads them through the framework's loaders and providers; then a key press and a PlayerPrefs entry.
    /// The port is PORT, else the environment variable EXAMPLE_RESOURCES_PORT, else 8931.
    /// </summary>
    public static class ResourcesExample
    {
        /// <summary>
        /// Run reads this only as a default, and an empty value counts as unset.
        /// </summary>
        public const string PortVariable = "EXAMPLE_RESOURCES_PORT";

        /// <summary>
        /// The caller's part: a behaviour that updates an IUpdatable every frame.
        /// </summary>
        public class UpdatableBehaviour : MonoBehaviour
        {
            /// <summary>
            /// May be null, and Update then does nothing.
            /// </summary>
            public IUpdatable Target;

            void Update() => Target?.Update();
        }

        /// <summary>
        /// The P0 format prints each fraction as a whole percentage, so 0.5 prints as 50 percent.
        /// </summary>
        sealed class PrintProgress : IProgress<float>
        {
            public void Report(float value) => Console.WriteLine($"  progress {value:P0}");
        }

        /// <summary>
        /// The host's part: fills the folder with a PNG image (32x16), a bundle (zip with greeting.txt) and a raw file.
        /// </summary>
        public static void WriteFiles(string folder)
        {
            Directory.CreateDirectory(folder);
            using (var bitmap = new Bitmap(32, 16))
            {
                // The Graphics is disposed before Save, so the fill is complete when the PNG is
                // written.
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(System.Drawing.Color.CornflowerBlue);
                bitmap.Save(Path.Combine(folder, "icon.png"), ImageFormat.Png);
            }
            // The writer is disposed first and closes the entry; disposing the archive afterwards
            // completes the zip file.
            using (var zip = new ZipArchive(File.Create(Path.Combine(folder, "texts.unity3d")), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("assets/greeting.txt").Open()))
                writer.Write("Hello from the bundle");
            File.WriteAllText(Path.Combine(folder, "notes.bin"), "notes served raw");
        }

        /// <summary>
        /// The game's resource table: one entry per served file, cached under its file name.
        /// </summary>
        public static IResourceInfo[] ResourceInfos(string baseUrl, params string[] files)
            => files.Select(f => (IResourceInfo)new GeneratedCommon.ResourceInfo(baseUrl + f, FileServer.ContentTypeOf(f), f)).ToArray();

        /// <summary>
        /// Runs engine frames until the task completes (at most maxFrames), then gives its result or throws its exception.
        /// </summary>
        public static T Wait<T>(Task<T> task, int maxFrames = 100000)
        {
            // Delegates to the untyped overload so that frame running and rethrowing happen in one
            // place. After that, Result is already available.
            Wait((Task)task, maxFrames);
            return task.Result;
        }

        public static void Wait(Task task, int maxFrames = 100000)
        {
            EngineHost.RunUntil(() => task.IsCompleted, maxFrames);
            // GetResult rethrows the task's own exception rather than wrapping it in an
            // AggregateException.
            task.GetAwaiter().GetResult();
        }

        public static int Run(string[] args)
        {
            // The --port argument beats the environment variable, which beats 8931. For example,
            // EXAMPLE_RESOURCES_PORT=9000 with --port 9100 gives 9100.
            var port = 8931;
            var fromEnvironment = Environment.GetEnvironmentVariable(PortVariable);
            if (!string.IsNullOrEmpty(fromEnvironment))
                port = int.Parse(fromEnvironment);
            // Anything other than no arguments or exactly the pair "--port PORT" is a usage error.
            // A lone "--port" has length 1 and is rejected.
            if (args.Length == 2 && args[0] == "--port")
                port = int.Parse(args[1]);
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: Example.exe resources [--port PORT]");
                return 2;
            }

            // The GUID in N format has no dashes and gives each run its own root, so cache and
            // PlayerPrefs files from another run are never reused.
            var root = Path.Combine(Path.GetTempPath(), "welnelio-resources-" + Guid.NewGuid().ToString("N"));
            try
            {
                var served = Path.Combine(root, "served");
                WriteFiles(served);
                EngineHost.Reset();
                // The PlayerPrefs file sits inside the root, so the finally block deletes it with
                // everything else.
                PlayerPrefs.FilePath = Path.Combine(root, "PlayerPrefs.txt");
                using (var server = new FileServer(served, port))
                {
                    Console.WriteLine($"serving {served} at {server.BaseUrl}");
                    // The server stays open for the whole of RunAsync, because the loaders fetch
                    // from its BaseUrl.
                    Wait(RunAsync(server.BaseUrl, new FileStorage(Path.Combine(root, "cache"))));
                }
                return 0;
            }
            finally
            {
                // Runs on success and on failure, and deletes the served files, the cache and the
                // PlayerPrefs file recursively.
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        static async Task RunAsync(string baseUrl, FileStorage storage)
        {
            // The order matters: the steps below use infos[0] as the image, infos[1] as the bundle
            // and infos[2] as the raw file.
            var infos = ResourceInfos(baseUrl, "icon.png", "texts.unity3d", "notes.bin");
            var preloader = new AssetBundlePreloader(infos, storage);
            Console.WriteLine($"preloading {preloader.LoadingInfo.Item.Denominator} resources into {storage.BasePath}");
            // The subscription is disposed once preloading ends, so only loads during preloading
            // are printed.
            using (preloader.LoadingInfo.Changed.Subscribe(f => Console.WriteLine($"  loaded {f}")))
            {
                await preloader.PreloadAllAsync(3, arg => Task.FromResult(false), new PrintProgress());
            }
            foreach (var file in storage.GetFiles().OrderBy(x => x))
                Console.WriteLine($"  cached {file}: {new FileInfo(Path.Combine(storage.BasePath, file)).Length} bytes");
            // A fresh preloader over the filled storage shows how many resources would still need
            // loading.
            Console.WriteLine($"cached again: {new AssetBundlePreloader(infos, storage).LoadingInfo.Item.Denominator} to load");

            // The first info is the PNG, so the size printed should be the 32x16 written by
            // WriteFiles.
            var texture = (Texture2D)await infos[0].GetLoader(storage).LoadAsync();
            Console.WriteLine($"texture {infos[0].Path}: {texture.width}x{texture.height}");

            var package = new AssetBundleResourcePackage(infos[1].GetLoader(storage));
            // "greeting" matches the entry assets/greeting.txt by its file name without extension.
            var greeting = (TextAsset)await package.LoadAsync("greeting", typeof(TextAsset));
            Console.WriteLine($"bundle {infos[1].Path} asset {greeting.name}: \"{greeting.text}\"");

            // The cast assumes that the .bin file's loader yields raw bytes.
            var raw = await ((IResourceLoader<byte[]>)infos[2].GetLoader(storage)).LoadAsync();
            // The asset is registered under Texts/notes so that a provider rooted at Texts finds
            // it as "notes".
            Resources.Register("Texts/notes", new TextAsset(raw));
            var resources = new UnityResourcesResourceProvider { RootPath = "Texts" };
            var text = await new StringResourceProvider(new DebugResourceProvider(resources)).LoadAsync<string>("notes");
            Console.WriteLine($"string provider Texts/notes: \"{text}\"");
            var bytes = await new RawDataResourceProvider(resources).LoadAsync<byte[]>("notes");
            // Prints the first four bytes as dash-separated hex, and throws if the data is shorter
            // than four bytes.
            Console.WriteLine($"raw-data provider Texts/notes: {bytes.Length} bytes, starting {BitConverter.ToString(bytes, 0, 4)}");

            var keyHandler = new KeyHandler(KeyCode.Space, () => true);
            // TrySetResult ignores any later key-up, so only the first one completes the task.
            var pressed = new TaskCompletionSource<bool>();
            using (keyHandler.KeyUp.Subscribe(_ => pressed.TrySetResult(true)))
            {
                // The behaviour calls the handler's Update every frame, which is how the handler
                // sees the simulated press.
                new GameObject("Input").AddComponent<UpdatableBehaviour>().Target = keyHandler;
                EngineHost.PressKey(KeyCode.Space);
                await pressed.Task;
                Console.WriteLine($"key handler: Space up at frame {Time.frameCount}");
            }

            var prefs = new PlayerPrefsStorage("example");
            using (var stream = prefs.OpenWrite("greeting"))
            {
                // The text written is the one loaded through the string provider above.
                var data = Encoding.UTF8.GetBytes(text);
                stream.Write(data, 0, data.Length);
                stream.Flush();
            }
            // The value is read back both through the storage and directly under example_greeting,
            // which shows how the storage names its key.
            using (var reader = new StreamReader(prefs.OpenRead("greeting")))
                Console.WriteLine($"PlayerPrefs example_greeting: \"{reader.ReadToEnd()}\" (stored as {PlayerPrefs.GetString("example_greeting")})");
        }
    }
}
