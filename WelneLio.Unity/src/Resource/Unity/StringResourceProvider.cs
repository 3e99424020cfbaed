/*
 * Lets callers ask for string. Such requests load a TextAsset from the inner provider and return
 * its text, while other types go on to the inner provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using UnityEngine;

namespace WelneLio.Resource.Unity
{
    /// <summary>
    /// TextAssetからstringの配列の読み込みをサポートするプロバイダ
    /// </summary>
    public class StringResourceProvider : FilterResourceProvider
    {
        public StringResourceProvider(IResourceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// TextAssetから文字列を読み込む
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>取得に失敗した場合はnull</returns>
        public override Task<T> LoadAsync<T>(string path)
        {
            if (typeof(T) == typeof(string))
            {
                var task = Inner.LoadAsync<TextAsset>(path);

                // A null task from the inner provider is returned as null instead of being mapped.
                if (task == null)
                    return null;

                return task.OnSuccess(x => (T)(object)x.text);
            }
            // Other types use the base class's LoadAsync.
            return base.LoadAsync<T>(path);
        }

        /// <summary>
        /// 指定したパスからすべて読み込む.
        /// stringを指定した場合はTextAssetの文字列を返す.
        /// </summary>
        /// <typeparam name="T">型を指定</typeparam>
        /// <param name="path">パス</param>
        /// <returns>読み込んだもの</returns>
        public override Task<IEnumerable<T>> LoadAllAsync<T>(string path)
        {
            if (typeof(T) == typeof(string))
            {
                var task = Inner.LoadAllAsync<TextAsset>(path);

                if (task == null)
                    return null;

                // Each TextAsset yields one string, so two assets under the path give two strings
                // in the same order.
                return task.OnSuccess(x => x.Select(y => (T)(object)y.text));
            }
            // Unlike LoadAsync, other types here call Inner directly instead of the base class.
            return Inner.LoadAllAsync<T>(path);
        }
    }
}
