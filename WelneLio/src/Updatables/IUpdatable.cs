/*
 * Disposable updater that can modify a value of type T passed by reference.
 */
using System;

namespace WelneLio.Updatables
{
    public interface IUpdatable<T> : IDisposable
    {
        void Update(ref T data);
        bool IsDisposed { get; }
    }
}
