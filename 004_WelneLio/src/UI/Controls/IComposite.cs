using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// A part of the hierarchy with a bag of values by type, which its descendants see.
    /// </summary>
    public interface IComposite
    {
        Transform transform { get; }

        IDictionary<Type, object> DataBag { get; }
    }

    public static class CompositeExtensions
    {
        /// <summary>
        /// The value of the type in the bag of x or of the nearest composite above it; default when none has one.
        /// </summary>
        public static T GetDataBagValue<T>(this IComposite x)
        {
            for (var t = x.transform; t != null; t = t.parent)
            {
                foreach (var composite in t.gameObject.GetComponents<IComposite>())
                {
                    if (composite.DataBag.TryGetValue(typeof(T), out var value)) return (T)value;
                }
            }
            return default(T);
        }

        public static void SetDataBagValue<T>(this IComposite x, T value) => x.DataBag[typeof(T)] = value;

        /// <summary>
        /// Clears the data context of every AsyncFrameworkElement of the object and its descendants.
        /// </summary>
        public static void ClearDataContextRecursive(this GameObject gameObject)
        {
            foreach (var element in gameObject.GetComponentsInChildren<AsyncFrameworkElement>(true)) element.ClearDataContext();
        }
    }
}
