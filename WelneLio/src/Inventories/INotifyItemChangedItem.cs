using System;

namespace WelneLio.Inventories
{
    /// <summary>
    /// A single value and the stream of its changes.
    /// </summary>
    public interface INotifyItemChangedItem<T>
    {
        T Item { get; }
        IObservable<T> Changed { get; }
    }
}
