/*
 * Lets callers ask for byte[]. Such requests go to the inner provider as TextAsset loads and are
 * mapped to each asset's bytes; every other type passes through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using UnityEngine;

namespace WelneLio.Resource.Unity
{
    /// <summary>
    /// TextAssetからバイナリデータの読み込みをサポートするプロバイダ
    /// </summary>
    public class RawDataResourceProvider : IResourceProvider
    {
        readonly IResourceProvider _inner;

        public RawDataResourceProvider(IResourceProvider inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Disposing this provider also disposes the inner provider.
        /// </summary>
        public void Dispose()
        {
            _inner.Dispose();
        }

        /// <summary>
        /// 指定したパスからすべて読み込む.
        /// byte[]を指定した場合はTextAssetのバイナリを返す.
        /// </summary>
        /// <typeparam name="T">型を指定</typeparam>
        /// <param name="path">パス</param>
        /// <returns>読み込んだもの</returns>
        public Task<IEnumerable<T>> LoadAllAsync<T>(string path)
        {
            if (typeof(T) == typeof(byte[]))
            {
                var task = _inner.LoadAllAsync<TextAsset>(path);

                // A null task from the inner provider, meaning nothing was loaded, is passed on as
                // null instead of being mapped.
                if (task == null)
                    return null;

                // The cast goes through object because T is known to be byte[] only at run time.
                return task.OnSuccess(x => x.Select(y => (T)(object)y.bytes));
            }
            return _inner.LoadAllAsync<T>(path);
        }

        /// <summary>
        /// 指定したパスから読み込む.
        /// byte[]を指定した場合はTextAssetのバイナリを返す.
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>読み込んだもの</returns>
        public Task<T> LoadAsync<T>(string path)
        {
            if (typeof(T) == typeof(byte[]))
            {
                var task = _inner.LoadAsync<TextAsset>(path);

                if (task == null)
                    return null;

                // Same mapping as in LoadAllAsync, for a single TextAsset.
                return task.OnSuccess(x => (T)(object)x.bytes);
            }
            return _inner.LoadAsync<T>(path);
        }
    }
}
