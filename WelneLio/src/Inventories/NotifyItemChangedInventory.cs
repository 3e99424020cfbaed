/*
 * Keeps items in a list and applies reset, add and update changes to it. It then republishes the
 * same change object to Changed subscribers, who therefore see the list already changed. Lookup by
 * identity is a linear search that takes the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using GeneratedCommon;

namespace WelneLio.Inventories
{
    /// <summary>
    /// Items in order; Apply makes a change and then tells it through Changed.
    /// </summary>
    public class NotifyItemChangedInventory<T> : INotifyItemChangedInventory<T> where T : IIdentifiable
    {
        private readonly List<T> _items = new List<T>();
        private readonly Subject<InventoryItemChangedArg> _changed = new Subject<InventoryItemChangedArg>();

        public IEnumerable<T> Items => _items;

        public IObservable<InventoryItemChangedArg> Changed => _changed;

        public T GetItem(Identity id)
        {
            var index = IndexOf(id);
            return index < 0 ? default(T) : _items[index];
        }

        public void Apply(InventoryItemChangedArg arg)
        {
            switch (arg.Type)
            {
                case InventoryItemChangedType.Reset:
                    _items.Clear();
                    _items.AddRange(arg.Items.Cast<T>());
                    break;
                case InventoryItemChangedType.Add:
                    // The item is appended even when one with the same identity exists; GetItem
                    // and Update then act on the earlier one.
                    _items.Add((T)arg.Item);
                    break;
                case InventoryItemChangedType.Update:
                    var item = (T)arg.Item;
                    var index = IndexOf(item.Id);
                    if (index < 0)
                    {
                        // Throwing before the notification means a failed update leaves both the
                        // list and Changed untouched.
                        throw new KeyNotFoundException("No item to update: " + item.Id);
                    }
                    _items[index] = item;
                    break;
            }
            _changed.OnNext(arg);
        }

        private int IndexOf(Identity id) => _items.FindIndex(x => x.Id.Equals(id));
    }
}
