using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace WelneLio.Inventories
{
    /// <summary>
    /// Holds a value and raises Changed when Update gives it another one.
    /// </summary>
    public class ItemHolder<T> : INotifyItemChangedItem<T>
    {
        private readonly Subject<T> _changed = new Subject<T>();
        private readonly bool _replay;

        public T Item { get; private set; }

        /// <summary>
        /// With replay, a new subscriber to Changed gets the current value first.
        /// </summary>
        public IObservable<T> Changed => _replay ? Observable.Defer(() => _changed.StartWith(Item)) : _changed;

        public ItemHolder(T item, bool replay)
        {
            Item = item;
            _replay = replay;
        }

        /// <summary>
        /// Raises Changed when the value differs from the held one, or always when forced.
        /// </summary>
        public void Update(T item, bool force)
        {
            var changed = !EqualityComparer<T>.Default.Equals(Item, item);
            Item = item;
            if (changed || force) _changed.OnNext(item);
        }
    }
}
