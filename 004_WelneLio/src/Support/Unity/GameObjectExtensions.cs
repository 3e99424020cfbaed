using UnityEngine;

namespace WelneLio.Support.Unity
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// An instance of the prefab under parent (or at the root of the active scene when null).
        /// </summary>
        public static GameObject Create(this GameObject prefab, GameObject parent, bool worldPositionStays = false)
            => Object.Instantiate(prefab, parent != null ? parent.transform : null, worldPositionStays);

        /// <summary>
        /// The component T of a new instance of the prefab under parent.
        /// </summary>
        public static T Create<T>(this GameObject prefab, GameObject parent) where T : Component
            => prefab.Create(parent).GetComponent<T>();
    }
}
