// Stand-in for Unity's engine (PlayerPrefs); not the real thing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Player preferences kept in the file that the host sets in PlayerPrefs.FilePath, so that a later run
    /// sees what an earlier one wrote. One line per key: base64(UTF-8 key):base64(UTF-8 value). Written on
    /// each change.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static string s_FilePath;
        private static Dictionary<string, string> s_Values;
        private static string s_LoadedFrom;

        /// <summary>Host: the file that holds the preferences.</summary>
        public static string FilePath
        {
            get
            {
                return s_FilePath;
            }
            set
            {
                lock (s_Lock)
                {
                    s_FilePath = value;
                    s_Values = null;
                }
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Values().ContainsKey(key);
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                return Values().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                Values()[key] = value ?? "";
                Write();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (Values().Remove(key)) Write();
            }
        }

        private static Dictionary<string, string> Values()
        {
            var path = FilePath;
            if (s_Values != null && s_LoadedFrom == path) return s_Values;
            s_Values = new Dictionary<string, string>();
            s_LoadedFrom = path;
            if (!File.Exists(path)) return s_Values;
            foreach (var line in File.ReadAllLines(path))
            {
                var separator = line.IndexOf(':');
                if (separator <= 0) continue;
                try
                {
                    var key = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(0, separator)));
                    var value = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(separator + 1)));
                    s_Values[key] = value;
                }
                catch (FormatException)
                {
                    // A damaged line is skipped, as a damaged entry would be lost in Unity.
                }
            }
            return s_Values;
        }

        private static void Write()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(s_LoadedFrom));
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            var lines = s_Values.Select(x =>
                Convert.ToBase64String(Encoding.UTF8.GetBytes(x.Key)) + ":" + Convert.ToBase64String(Encoding.UTF8.GetBytes(x.Value)));
            File.WriteAllLines(s_LoadedFrom, lines);
        }
    }
}
