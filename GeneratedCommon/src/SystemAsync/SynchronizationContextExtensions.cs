using System;
using System.Threading;
using System.Threading.Tasks;

namespace SystemAsync {
	public static class SynchronizationContextExtensions {
		/// <summary>
		/// Runs func on the context and gives its result.
		/// </summary>
		public static Task<T> PostAsync<T>( this SynchronizationContext context, Func<Task<T>> func ) {
			var tcs = new TaskCompletionSource<T>();
			context.Post( async _ => {
				try {
					tcs.TrySetResult( await func() );
				}
				catch( OperationCanceledException ) {
					tcs.TrySetCanceled();
				}
				catch( Exception ex ) {
					tcs.TrySetException( ex );
				}
			}, null );
			return tcs.Task;
		}

		/// <summary>
		/// Runs action at once when called on the context, else posts it there.
		/// </summary>
		public static void PostIfNotCurrent( this SynchronizationContext context, Action action ) {
			if( SynchronizationContext.Current == context ) action();
			else context.Post( _ => action(), null );
		}
	}
}
