/*
 * Instantiates prefabs under a parent object, with a typed variant that fetches a component from
 * the new instance.
 */
using UnityEngine;

namespace WelneLio.Support.Unity
{
    /// <summary>
    /// The typed Create keeps worldPositionStays false, so the prefab's local transform values are
    /// kept under the parent, and it gives null when the instance has no T.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// prefabのインスタンスをparentの下に生成する（parentがnullの場合はアクティブなシーンのルートに生成）
        /// </summary>
        public static GameObject Create(this GameObject prefab, GameObject parent, bool worldPositionStays = false)
            => Object.Instantiate(prefab, parent != null ? parent.transform : null, worldPositionStays);

        /// <summary>
        /// prefabのインスタンスをparentの下に生成し、そのコンポーネントTを返す
        /// </summary>
        public static T Create<T>(this GameObject prefab, GameObject parent) where T : Component
            => prefab.Create(parent).GetComponent<T>();
    }
}
