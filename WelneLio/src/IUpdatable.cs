/*
 * Disposable object with an Update method and a flag reporting whether it is disposed.
 */
using System;

namespace WelneLio
{
    public interface IUpdatable : IDisposable
    {
        void Update();
        bool IsDisposed { get; }
    }
}
