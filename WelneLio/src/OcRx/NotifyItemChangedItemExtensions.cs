/*
 * Projects a value holder through a selector without copying. The projected Item calls the
 * selector on each read and Changed maps each source change, so subscription and replay behaviour
 * come from the source.
 */
using System;
using System.Reactive.Linq;
using WelneLio.Inventories;

namespace OcRx
{
    public static class NotifyItemChangedItemExtensions
    {
        /// <summary>
        /// The value and its changes, each passed through the selector.
        /// </summary>
        public static INotifyItemChangedItem<TResult> Select<T, TResult>(this INotifyItemChangedItem<T> source, Func<T, TResult> selector)
            => new SelectItem<T, TResult>(source, selector);

        private class SelectItem<T, TResult> : INotifyItemChangedItem<TResult>
        {
            private readonly INotifyItemChangedItem<T> _source;
            private readonly Func<T, TResult> _selector;

            public SelectItem(INotifyItemChangedItem<T> source, Func<T, TResult> selector)
            {
                _source = source;
                _selector = selector;
            }

            /// <summary>
            /// The result is not cached, so each read of Item runs the selector again.
            /// </summary>
            public TResult Item => _selector(_source.Item);

            public IObservable<TResult> Changed => _source.Changed.Select(_selector);
        }
    }
}
