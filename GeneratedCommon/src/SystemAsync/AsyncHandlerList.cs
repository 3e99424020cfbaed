/*
 * Keeps async handlers that InvokeAsync awaits one at a time, in subscription order; disposing a
 * subscription removes its handler, and disposing the list removes all.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace SystemAsync {
	public delegate Task<T> AsyncFunc<T>( CancellationToken ct );

	/// <summary>
	/// An event whose handlers are awaited, one after another, by the one who raises it.
	/// </summary>
	public interface IAsyncEvent<T> {
		IDisposable Subscribe( Func<object, T, Task> handler );
	}

	public class AsyncHandlerList<T> : IAsyncEvent<T>, IDisposable {
		readonly List<Func<object, T, Task>> _handlers = new List<Func<object, T, Task>>();

		public IDisposable Subscribe( Func<object, T, Task> handler ) {
			_handlers.Add( handler );
			return Disposable.Create( () => _handlers.Remove( handler ) );
		}

		public async Task InvokeAsync( object sender, T args ) {
			// Iterating a copy lets handlers subscribe or unsubscribe mid-call without breaking
			// the loop; a fault stops the remaining handlers.
			foreach( var handler in _handlers.ToArray() ) await handler( sender, args );
		}

		public void Dispose() => _handlers.Clear();
	}
}
