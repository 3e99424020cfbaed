/*
 * Opens an AssetBundle from a file path that the inner loader supplies relative to the local
 * storage's BasePath, retrying up to RetryMax times.
 */
using System.Threading.Tasks;
using GeneratedCommon;
using WelneLio.Storage;
using UnityEngine;

namespace WelneLio.Loader.Unity
{
    public class AssetBundleLoader : DeletableFilterResourceLoader<string, AssetBundle>
    {
        readonly ILocalStorage _localStorage;

        string BasePath => _localStorage?.BasePath ?? "";

        public AssetBundleLoader(IResourceLoader<string> loader, IResourceInfo info, ILocalStorage storage) : base(loader, info, storage)
        {
            _localStorage = storage;
        }

        const int RetryMax = 5;
        public override async Task<AssetBundle> LoadAsync()
        {
            AssetBundle asset = null;
            var retryCount = 0;
            // After each null bundle the stored copy is deleted through Deleter before the next
            // try; after 5 failures null is returned.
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

        private async Task<AssetBundle> LoadAsyncInternal()
        {
            var path = await Loader.LoadAsync();
            // With BasePath "cache" and path "ab/ui", the bundle is opened from "cache/ab/ui";
            // without local storage the path becomes "/ab/ui".
            var loadPath = $"{BasePath}/{path}";
            var request = AssetBundle.LoadFromFileAsync(loadPath);
            await request;
            return request.assetBundle;
        }
    }
}
