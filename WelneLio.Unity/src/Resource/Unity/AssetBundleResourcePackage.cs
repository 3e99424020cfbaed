/*
 * Serves assets from whatever its loader returns, loading afresh on each call. When the result is
 * an AssetBundle, it takes out the asset or assets and unloads the bundle one frame later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelneLio.Loader;
using UnityEngine;

namespace WelneLio.Resource.Unity
{
    public class AssetBundleResourcePackage : IResourcePackage
    {
        IResourceLoader _loader;

        public AssetBundleResourcePackage(IResourceLoader loader)
        {
            _loader = loader;
        }

        public Task<object> LoadAsync(string name, System.Type type)
        {
            return LoadAsset(name, type);
        }

        public Task<IEnumerable<object>> LoadAllAsync(System.Type type)
        {
            return LoadAllAssets(type);
        }

        private async Task<object> LoadAsset(string name, System.Type type)
        {
            var result = await _loader.LoadAsync();
            var assetBundle = result as AssetBundle;
            // A result that is not a bundle, such as a Texture2D or bytes, is returned as it is,
            // and name and type are ignored.
            if (assetBundle == null)
                return result;

            object loadedData;
            // A null or empty name loads the bundle's first asset.
            if (string.IsNullOrEmpty(name))
            {
                var names = assetBundle.GetAllAssetNames();
                loadedData = assetBundle.LoadAsset(names[0], type);
            }
            else
            {
                loadedData = assetBundle.LoadAsset(name, type);
            }

            // The delay is not awaited, so the asset is returned before the unload. Unload(false)
            // frees the bundle but keeps alive the assets already loaded from it.
            TaskHelper.DelayFrame(1)
                .GetAwaiter()
                .OnCompleted(() => assetBundle.Unload(false));

            return loadedData;
        }

        private async Task<IEnumerable<object>> LoadAllAssets(System.Type type)
        {
            var result = await _loader.LoadAsync();


            var assetBundle = result as AssetBundle;
            // Here a result that is not a bundle gives null, unlike LoadAsset.
            if (assetBundle == null)
                return null;

            var loadedDatas = assetBundle.LoadAllAssets(type);

            TaskHelper.DelayFrame(1)
                .GetAwaiter()
                .OnCompleted(() => assetBundle.Unload(false));

            return loadedDatas.Cast<object>();
        }
    }
}
