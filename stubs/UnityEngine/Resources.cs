// Stand-in for Unity's engine (Resources); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Assets of the Resources folders, registered by the host under Unity paths ('/'-separated, no extension).
    /// Paths are compared without case; "a//b", "a/b/" and "a/b" are the same path.
    /// </summary>
    public static class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

        /// <summary>Host: registers an asset under a path. An unnamed asset is named after the path's last part.</summary>
        public static void Register(string path, Object asset)
        {
            if (ReferenceEquals(asset, null)) throw new ArgumentNullException(nameof(asset));
            var normalized = Normalize(path);
            if (string.IsNullOrEmpty(asset.name)) asset.name = normalized.Split('/').Last();
            s_Assets.Add(new KeyValuePair<string, Object>(normalized, asset));
        }

        internal static void Clear()
        {
            s_Assets.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>The asset at the path that is of the type (a component type gets the component of a prefab's root).</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var normalized = Normalize(path);
            return s_Assets
                .Where(x => string.Equals(x.Key, normalized, StringComparison.OrdinalIgnoreCase))
                .Select(x => AsType(x.Value, systemTypeInstance))
                .FirstOrDefault(x => !ReferenceEquals(x, null));
        }

        /// <summary>All assets of the type at the path or in the folder it names and its subfolders.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var normalized = Normalize(path);
            return s_Assets
                .Where(x => normalized.Length == 0
                    || string.Equals(x.Key, normalized, StringComparison.OrdinalIgnoreCase)
                    || x.Key.StartsWith(normalized + "/", StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
                .Select(x => AsType(x.Value, systemTypeInstance))
                .Where(x => !ReferenceEquals(x, null))
                .ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return AsyncOperation.CompleteNextFrame(new AsyncOperation(), null);
        }

        private static Object AsType(Object asset, Type type)
        {
            if (asset.m_Destroyed || type == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            return null;
        }

        internal static string Normalize(string path)
        {
            return string.Join("/", (path ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
