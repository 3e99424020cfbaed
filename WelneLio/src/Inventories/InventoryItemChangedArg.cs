using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelneLio.Inventories
{
    public enum InventoryItemChangedType
    {
        Reset,
        Add,
        Update,
    }

    /// <summary>
    /// One change to an inventory or a value: all items replaced, one item added, or one item or the value updated.
    /// </summary>
    public class InventoryItemChangedArg
    {
        public InventoryItemChangedType Type { get; }

        /// <summary>
        /// The new items of a Reset.
        /// </summary>
        public IEnumerable Items { get; }

        /// <summary>
        /// The item of an Add or Update.
        /// </summary>
        public object Item { get; }

        InventoryItemChangedArg(InventoryItemChangedType type, IEnumerable items, object item)
        {
            Type = type;
            Items = items;
            Item = item;
        }

        public static InventoryItemChangedArg Reset<T>(IEnumerable<T> items) => new InventoryItemChangedArg(InventoryItemChangedType.Reset, items.ToArray(), null);

        public static InventoryItemChangedArg Add<T>(T item) => new InventoryItemChangedArg(InventoryItemChangedType.Add, null, item);

        public static InventoryItemChangedArg Update<T>(T item) => new InventoryItemChangedArg(InventoryItemChangedType.Update, null, item);
    }
}
