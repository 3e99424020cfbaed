/*
 * Maps folder-like storage onto flat PlayerPrefs keys. Each path becomes BasePath, an underscore
 * and the path, and contents are read and written through PlayerPrefsStream as Base64 strings.
 * Folders exist only as key prefixes, so nothing can be listed or deleted as a whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelneLio.Storage
{
    public class PlayerPrefsStorage : ILocalStorage
    {
        public string BasePath { get; }

        public PlayerPrefsStorage(string basePath)
        {
            BasePath = basePath;
        }

        string CombineWithBasePath(string path)
        {
            // E.g. base "save" with path "a" gives the key "save_a".
            return $"{BasePath}_{path}";
        }

        public IStorage OpenFolder(string path)
        {
            // Nested folders chain prefixes: OpenFolder("user") on "save" gives "save_user", whose
            // file "a" is stored under "save_user_a".
            var newPath = CombineWithBasePath(path);
            return new PlayerPrefsStorage(newPath);
        }

        public void Delete()
        {
        }

        public void Delete(string path)
        {
            UnityEngine.PlayerPrefs.DeleteKey(CombineWithBasePath(path));
        }

        public bool Exists(string path)
        {
            return UnityEngine.PlayerPrefs.HasKey(CombineWithBasePath(path));
        }

        public Stream OpenRead(string path)
        {
            return new PlayerPrefsStream(CombineWithBasePath(path));
        }

        public Stream OpenWrite(string path)
        {
            // The key is removed first, so the stream starts empty. If the stream is disposed
            // without a write, the key stays deleted.
            Delete(path);
            return new PlayerPrefsStream(CombineWithBasePath(path));
        }

        /// <summary>
        /// PlayerPrefs has no way to list keys, so both listings are always empty.
        /// </summary>
        public IEnumerable<string> GetFiles()
        {
            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetFolders()
        {
            return Enumerable.Empty<string>();
        }

        public void Move(string sourceFileName, string destFileName)
        {
            var source = CombineWithBasePath(sourceFileName);
            var dest = CombineWithBasePath(destFileName);
            if (!UnityEngine.PlayerPrefs.HasKey(source))
                throw new FileNotFoundException("キーが見つかりません", source);
            if (UnityEngine.PlayerPrefs.HasKey(dest))
                throw new IOException("キーが既に存在します: " + dest);

            // Values are copied as strings, which is how PlayerPrefsStream stores them; the source
            // key is deleted only after the copy.
            UnityEngine.PlayerPrefs.SetString(dest, UnityEngine.PlayerPrefs.GetString(source));
            UnityEngine.PlayerPrefs.DeleteKey(source);
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            var source = CombineWithBasePath(sourceFileName);
            var dest = CombineWithBasePath(destFileName);
            if (!UnityEngine.PlayerPrefs.HasKey(source))
                throw new FileNotFoundException("キーが見つかりません", source);
            if (!overwrite && UnityEngine.PlayerPrefs.HasKey(dest))
                throw new IOException("キーが既に存在します: " + dest);

            UnityEngine.PlayerPrefs.SetString(dest, UnityEngine.PlayerPrefs.GetString(source));
        }
    }
}
