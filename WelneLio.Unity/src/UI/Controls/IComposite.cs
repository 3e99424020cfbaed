/*
 * Gives hierarchy elements a per-type value store and reads values by searching from an element up
 * through its parents, so a value set on an ancestor reaches every descendant with none closer. It
 * also clears the data objects of a whole subtree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// 型ごとの値を持つデータバッグを持つ階層の要素（子孫から参照される）
    /// </summary>
    public interface IComposite
    {
        Transform transform { get; }

        IDictionary<Type, object> DataBag { get; }
    }

    public static class CompositeExtensions
    {
        /// <summary>
        /// xまたはその親方向で最も近いICompositeのデータバッグから型Tの値を取得する。見つからない場合はdefault
        /// </summary>
        public static T GetDataBagValue<T>(this IComposite x)
        {
            // The search starts at x's own GameObject and checks every IComposite on each level
            // before moving up. Example: the child has no int entry and the parent holds 5, so the
            // call returns 5.
            for (var t = x.transform; t != null; t = t.parent)
            {
                foreach (var composite in t.gameObject.GetComponents<IComposite>())
                {
                    if (composite.DataBag.TryGetValue(typeof(T), out var value))
                    {
                        return (T)value;
                    }
                }
            }
            return default(T);
        }

        public static void SetDataBagValue<T>(this IComposite x, T value) => x.DataBag[typeof(T)] = value;

        /// <summary>
        /// オブジェクトとその子孫のすべてのAsyncFrameworkElementのDataContextをクリアする
        /// </summary>
        public static void ClearDataContextRecursive(this GameObject gameObject)
        {
            foreach (var element in gameObject.GetComponentsInChildren<AsyncFrameworkElement>(true))
            {
                element.ClearDataContext();
            }
        }
    }
}
