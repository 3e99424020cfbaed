using System;
using System.Collections.Generic;

namespace WelneLio.Inventories
{
    public interface IInventory<T>
    {
        IEnumerable<T> Items { get; }

        /// <summary>
        /// The item of that identity, or default when there is none.
        /// </summary>
        T GetItem(Identity id);
    }

    /// <summary>
    /// An inventory that tells each change it is given.
    /// </summary>
    public interface INotifyItemChangedInventory<T> : IInventory<T>
    {
        IObservable<InventoryItemChangedArg> Changed { get; }
    }
}
