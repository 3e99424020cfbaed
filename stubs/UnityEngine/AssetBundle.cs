// Stand-in for Unity's engine (AssetBundle); not the real thing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An asset bundle in the stand-in's own format: a zip file whose entries are the assets. Every entry
    /// can be loaded as a TextAsset named after the entry's file name without extension; .png, .jpg, .jpeg
    /// and .gif entries can also be loaded as a Texture2D (preferred when both types fit). Asset names are
    /// the entries' paths in lower case. As in Unity, a file can't be loaded twice until it is unloaded.
    /// </summary>
    public class AssetBundle : Object
    {
        private sealed class Entry
        {
            internal string path;
            internal string assetName;
            internal byte[] data;
            internal bool isImage;
            internal Texture2D texture;
            internal TextAsset textAsset;
            internal bool textureFailed;
        }

        private static readonly HashSet<string> s_LoadedFiles = new HashSet<string>();

        private readonly string m_File;
        private readonly List<Entry> m_Entries;
        private bool m_Unloaded;

        private AssetBundle(string file, List<Entry> entries)
        {
            m_File = file;
            m_Entries = entries;
            name = Path.GetFileNameWithoutExtension(file);
        }

        internal static void Clear()
        {
            s_LoadedFiles.Clear();
        }

        /// <summary>Loads the bundle at the start of the next frame; assetBundle is null when the file is missing or not a bundle.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            return AsyncOperation.CompleteNextFrame(request, () => request.m_AssetBundle = LoadFromFile(path));
        }

        public static AssetBundle LoadFromFile(string path)
        {
            var file = Path.GetFullPath(path);
            if (s_LoadedFiles.Contains(file))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            if (!File.Exists(file))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            var entries = new List<Entry>();
            try
            {
                using (var zip = ZipFile.OpenRead(file))
                {
                    foreach (var zipEntry in zip.Entries)
                    {
                        if (zipEntry.FullName.EndsWith("/")) continue;
                        using (var stream = zipEntry.Open())
                        using (var memory = new MemoryStream())
                        {
                            stream.CopyTo(memory);
                            var entryPath = zipEntry.FullName.Replace('\\', '/');
                            var extension = Path.GetExtension(entryPath).ToLowerInvariant();
                            entries.Add(new Entry
                            {
                                path = entryPath.ToLowerInvariant(),
                                assetName = Path.GetFileNameWithoutExtension(entryPath),
                                data = memory.ToArray(),
                                isImage = extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".gif",
                            });
                        }
                    }
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"Unable to read header from archive file: {path}");
                return null;
            }
            s_LoadedFiles.Add(file);
            return new AssetBundle(file, entries);
        }

        public string[] GetAllAssetNames()
        {
            return m_Unloaded ? new string[0] : m_Entries.Select(x => x.path).ToArray();
        }

        /// <summary>The asset named by its full path or its file name (with or without extension), if it can be of the type.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (CheckUnloaded() || name == null) return null;
            var wanted = name.Replace('\\', '/').ToLowerInvariant();
            return m_Entries
                .Where(x => x.path == wanted
                    || WithoutExtension(x.path) == wanted
                    || Path.GetFileName(x.path) == wanted
                    || Path.GetFileNameWithoutExtension(x.path) == wanted)
                .Select(x => AsType(x, type))
                .FirstOrDefault(x => !ReferenceEquals(x, null));
        }

        public Object[] LoadAllAssets(Type type)
        {
            if (CheckUnloaded()) return new Object[0];
            return m_Entries.Select(x => AsType(x, type)).Where(x => !ReferenceEquals(x, null)).ToArray();
        }

        /// <summary>Unloads the bundle (the object becomes null); with true, destroys the assets loaded from it too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Unloaded) return;
            m_Unloaded = true;
            s_LoadedFiles.Remove(m_File);
            if (unloadAllLoadedObjects)
            {
                foreach (var entry in m_Entries)
                {
                    if (entry.texture != null) entry.texture.m_Destroyed = true;
                    if (entry.textAsset != null) entry.textAsset.m_Destroyed = true;
                }
            }
            m_Destroyed = true;
        }

        private bool CheckUnloaded()
        {
            if (m_Unloaded) Debug.LogError("This AssetBundle has been unloaded.");
            return m_Unloaded;
        }

        private static string WithoutExtension(string path)
        {
            var extension = Path.GetExtension(path);
            return path.Substring(0, path.Length - extension.Length);
        }

        private static Object AsType(Entry entry, Type type)
        {
            if (entry.isImage && type.IsAssignableFrom(typeof(Texture2D)) && !entry.textureFailed)
            {
                if (entry.texture == null)
                {
                    var texture = new Texture2D(0, 0, TextureFormat.RGBA32, false) { name = entry.assetName };
                    if (texture.LoadImage(entry.data)) entry.texture = texture;
                    else entry.textureFailed = true;
                }
                if (entry.texture != null) return entry.texture;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                return entry.textAsset ?? (entry.textAsset = new TextAsset(entry.data) { name = entry.assetName });
            }
            return null;
        }
    }

    /// <summary>The asynchronous load of an asset bundle.</summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_AssetBundle;

        internal AssetBundleCreateRequest()
        {
        }

        public AssetBundle assetBundle => m_AssetBundle;
    }
}
