using System.IO;
using System.Threading.Tasks;
using GeneratedCommon;
using WelneLio.Storage;

namespace WelneLio.Loader
{
    public static class ResourceInfoStorageExtensions
    {
        /// <summary>
        /// Whether the storage holds the resource's cached copy.
        /// </summary>
        public static bool IsCached(this IResourceInfo info, IStorage storage)
        {
            return storage != null && storage.Exists(info.Path);
        }
    }

    /// <summary>
    /// Answers the cached copy from the storage; else loads through the inner loader and stores the result.
    /// </summary>
    public class StoragedResourceLoader<T> : FilterResourceLoader<T, T>
    {
        private readonly IStorage _storage;
        private readonly IBinarySerializer<T> _serializer;

        public StoragedResourceLoader(IResourceLoader<T> loader, IStorage storage, IBinarySerializer<T> serializer) : base(loader)
        {
            _storage = storage;
            _serializer = serializer;
        }

        public override async Task<T> LoadAsync()
        {
            var path = ResourceInfo.Path;
            if (_storage.Exists(path))
            {
                using (var stream = _storage.OpenRead(path))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return _serializer.Deserialize(memory.ToArray());
                }
            }

            var result = await Loader.LoadAsync();
            if (result == null)
                return result;

            var bytes = _serializer.Serialize(result);
            if (bytes.Length == 0)
                return result;

            using (var stream = _storage.OpenWrite(path))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
            return result;
        }
    }

    /// <summary>
    /// Makes sure the storage holds the resource (loading and storing it when missing) and answers its path in the storage.
    /// </summary>
    public class StoragedPathResourceLoader<T> : FilterResourceLoader<T, string>
    {
        private readonly IStorage _storage;
        private readonly StoragedResourceLoader<T> _storaged;

        public StoragedPathResourceLoader(IResourceLoader<T> loader, IStorage storage, IBinarySerializer<T> serializer) : base(loader)
        {
            _storage = storage;
            _storaged = new StoragedResourceLoader<T>(loader, storage, serializer);
        }

        public override async Task<string> LoadAsync()
        {
            if (!ResourceInfo.IsCached(_storage))
                await _storaged.LoadAsync();
            return ResourceInfo.Path;
        }
    }

    /// <summary>
    /// Deletes a resource's cached copy, so that the next load fetches it again.
    /// </summary>
    public class StoragedResourceDeleter
    {
        private readonly IResourceInfo _info;
        private readonly IStorage _storage;

        public StoragedResourceDeleter(IResourceInfo info, IStorage storage)
        {
            _info = info;
            _storage = storage;
        }

        public void Delete()
        {
            if (_info.IsCached(_storage))
                _storage.Delete(_info.Path);
        }
    }
}
