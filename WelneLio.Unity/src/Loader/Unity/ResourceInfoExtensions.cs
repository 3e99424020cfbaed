/*
 * Builds loader chains for an IResourceInfo: a WWWLoader download, wrapped in storage caching when
 * a storage is given, with a decoding loader on top for some content types.
 */
using System;
using WelneLio.Storage;
using GeneratedCommon;

namespace WelneLio.Loader.Unity
{
    /// <summary>
    /// IResourceInfo関連拡張メソッド
    /// </summary>
    public static class ResourceInfoExtensions
    {
        public static IResourceLoader GetLoader(this IResourceInfo info, IStorage storage)
        {
            // The MIME content type chooses the loader. Bundles get a file-path loader, images a
            // Texture2D decoder and octet-stream raw bytes; any other type returns null.
            switch (info.ContentType)
            {
                case "application/vnd.unity":
                    // A storage that is not an ILocalStorage is passed as null, which makes
                    // BasePath empty.
                    return new AssetBundleLoader(info.GetPathLoader(storage), info, storage as ILocalStorage);
                case "image/png":
                case "image/jpeg":
                case "image/gif":
                    return new Texture2DLoader(info.GetBytesLoader(storage), info, storage);
                case "application/octet-stream":
                    return info.GetBytesLoader(storage);
            }

            return null;
        }

        public static IResourceLoader<byte[]> GetBytesLoader(this IResourceInfo info, IStorage storage)
        {
            // The 60-second timeout applies to a stalled download, not to the total time.
            IResourceLoader<byte[]> loader = new WWWLoader(info)
            {
                Timeout = TimeSpan.FromSeconds(60)
            };

            // バッファを持つ必要がなければストレージにキャッシュしない
            if (storage != null)
                loader = new StoragedResourceLoader<byte[]>(loader, storage, new ThroughBinarySerializer());

            return loader;
        }

        private static IResourceLoader<string> GetPathLoader(this IResourceInfo info, IStorage storage)
        {
            // Asset bundles are opened from a file, so this path needs a storage and throws
            // without one.
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));

            IResourceLoader<byte[]> loader = new WWWLoader(info)
            {
                Timeout = TimeSpan.FromSeconds(60)
            };

            return new StoragedPathResourceLoader<byte[]>(loader, storage, new ThroughBinarySerializer());
        }
    }
}
