/*
 * Maps each relative path onto a folder with Path.Combine and forwards the call to System.IO, so a
 * sub storage from OpenFolder is another FileStorage one level deeper. Nothing is created until
 * OpenWrite. When the folder is missing, the listing and delete methods return empty or do nothing
 * instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelneLio.Storage
{
    /// <summary>
    /// ILocalStorage over a folder on disk; the folder is created when first written to.
    /// </summary>
    public class FileStorage : ILocalStorage
    {
        public string BasePath { get; }

        public FileStorage(string basePath)
        {
            BasePath = basePath;
        }

        /// <summary>
        /// A rooted path makes Path.Combine drop BasePath, so the result then lies outside this
        /// storage.
        /// </summary>
        private string GetFullPath(string path) => Path.Combine(BasePath, path);

        /// <summary>
        /// The folder need not exist yet.
        /// </summary>
        public IStorage OpenFolder(string path) => new FileStorage(GetFullPath(path));

        public void Delete()
        {
            // Deletes recursively; a missing folder is a no-op.
            if (Directory.Exists(BasePath)) Directory.Delete(BasePath, true);
        }

        public void Delete(string path)
        {
            var fullPath = GetFullPath(path);
            if (File.Exists(fullPath)) File.Delete(fullPath);
        }

        /// <summary>
        /// True only for files; a folder with that name gives false.
        /// </summary>
        public bool Exists(string path) => File.Exists(GetFullPath(path));

        public Stream OpenRead(string path) => File.OpenRead(GetFullPath(path));

        public Stream OpenWrite(string path)
        {
            var fullPath = GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            // File.Create truncates an existing file to zero length.
            return File.Create(fullPath);
        }

        public IEnumerable<string> GetFiles()
            => Directory.Exists(BasePath) ? Directory.GetFiles(BasePath).Select(Path.GetFileName).ToArray() : new string[0];

        public IEnumerable<string> GetFolders()
            => Directory.Exists(BasePath) ? Directory.GetDirectories(BasePath).Select(Path.GetFileName).ToArray() : new string[0];

        /// <summary>
        /// File.Move throws when the destination already exists.
        /// </summary>
        public void Move(string sourceFileName, string destFileName) => File.Move(GetFullPath(sourceFileName), GetFullPath(destFileName));

        public void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(GetFullPath(sourceFileName), GetFullPath(destFileName), overwrite);
    }
}
