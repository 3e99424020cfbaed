/*
 * Implements IResourceProvider over plain files, reading synchronously and returning completed
 * tasks. LoadAsync matches a file by its name with any extension, and LoadAllAsync reads every
 * file of a folder. Both go through Read, which supports only string and byte[].
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelneLio.Resource;

namespace Example
{
    /// <summary>
    /// The host's part: resources as files under a folder, found by path without extension as Unity's
    /// Resources finds them; text for string, bytes for byte[]; null when missing.
    /// </summary>
    public sealed class FileResourceProvider : IResourceProvider
    {
        private readonly string _root;

        public FileResourceProvider(string root)
        {
            _root = root;
        }

        public Task<T> LoadAsync<T>(string path)
        {
            var full = Path.Combine(_root, path);
            var folder = Path.GetDirectoryName(full);
            // "Masters/Item" matches Masters/Item.json or any other extension; with several
            // matches, the one taken depends on the file system's order.
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            // A missing file gives a completed task holding default(T), not a null task.
            return Task.FromResult(file == null ? default(T) : Read<T>(file));
        }

        public Task<IEnumerable<T>> LoadAllAsync<T>(string path)
        {
            var folder = Path.Combine(_root, path);
            // Not recursive; ordinal sorting gives the same order on every platform.
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(x => x, StringComparer.Ordinal) : Enumerable.Empty<string>();
            // ToArray reads every file now, so an unsupported T throws here unless the folder is
            // empty.
            return Task.FromResult<IEnumerable<T>>(files.Select(Read<T>).ToArray());
        }

        private static T Read<T>(string file)
        {
            if (typeof(T) == typeof(string)) return (T)(object)File.ReadAllText(file);
            if (typeof(T) == typeof(byte[])) return (T)(object)File.ReadAllBytes(file);
            throw new NotSupportedException("Files load as string or byte[], not " + typeof(T).Name);
        }

        public void Dispose()
        {
        }
    }
}
