using System.Collections.Generic;
using System.IO;

namespace WelneLio.Storage
{
    /// <summary>
    /// A folder of named blobs. Paths are relative to the storage; OpenFolder gives a sub storage.
    /// </summary>
    public interface IStorage
    {
        IStorage OpenFolder(string path);
        /// <summary>
        /// Deletes everything in this storage.
        /// </summary>
        void Delete();
        void Delete(string path);
        bool Exists(string path);
        Stream OpenRead(string path);
        /// <summary>
        /// Opens an empty stream; what was stored under the path is replaced.
        /// </summary>
        Stream OpenWrite(string path);
        IEnumerable<string> GetFiles();
        IEnumerable<string> GetFolders();
        void Move(string sourceFileName, string destFileName);
        void Copy(string sourceFileName, string destFileName, bool overwrite);
    }

    /// <summary>
    /// A storage whose paths lie under BasePath on this device.
    /// </summary>
    public interface ILocalStorage : IStorage
    {
        string BasePath { get; }
    }

    public interface IBinarySerializer<T>
    {
        byte[] Serialize(T value);
        T Deserialize(byte[] value);
    }
}
