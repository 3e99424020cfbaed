/*
 * Decodes downloaded image bytes into a Texture2D, retrying up to RetryMax times and deleting the
 * stored bytes through Deleter after each failed decode.
 */
using System;
using System.Threading.Tasks;
using GeneratedCommon;
using WelneLio.Resource;
using WelneLio.Storage;
using UnityEngine;

namespace WelneLio.Loader.Unity
{
    public class Texture2DLoader : DeletableFilterResourceLoader<byte[], Texture2D>
    {
        public Texture2DLoader(IResourceLoader<byte[]> loader, IResourceInfo info, IStorage storage) : base(loader, info, storage)
        {
        }

        const int RetryMax = 5;
        public override async Task<Texture2D> LoadAsync()
        {
            Texture2D asset = null;
            var retryCount = 0;
            while (asset == null && retryCount < RetryMax)
            {
                asset = await LoadAsyncInternal();
                if (asset == null)
                {
                    Deleter.Delete();
                    ++retryCount;
                }
            }
            return asset;
        }

        private async Task<Texture2D> LoadAsyncInternal()
        {
            var result = await Loader.LoadAsync();

            // The 0x0 size is only a starting value; LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            if (!texture.LoadImage(result))
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }

            // Images no larger than 8 pixels on both sides count as failures, e.g. 8x8 is rejected
            // while 8x9 passes. The texture is destroyed so that it does not leak.
            if (texture.width <= 8 && texture.height <= 8)
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }

            return texture;
        }
    }
}
