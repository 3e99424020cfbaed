using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace GeneratedCommon.Tasks {
	public static class ObservableTaskExtensions {
		/// <summary>
		/// The first value of the sequence as a task. When ct cancels first, the task ends Canceled,
		/// or, with isExceptionCanceled false, faults with an OperationCanceledException.
		/// A sequence that completes without a value faults with InvalidOperationException.
		/// </summary>
		public static Task<T> ToFirstTask<T>( this IObservable<T> source, CancellationToken ct, bool isExceptionCanceled = true ) {
			var tcs = new TaskCompletionSource<T>();
			if( ct.IsCancellationRequested ) {
				SetCanceled( tcs, ct, isExceptionCanceled );
				return tcs.Task;
			}
			var subscription = new SingleAssignmentDisposable();
			var ctr = ct.Register( () => SetCanceled( tcs, ct, isExceptionCanceled ) );
			tcs.Task.ContinueWith( _ => {
				ctr.Dispose();
				subscription.Dispose();
			}, TaskContinuationOptions.ExecuteSynchronously );
			subscription.Disposable = source.Subscribe(
				x => tcs.TrySetResult( x ),
				e => tcs.TrySetException( e ),
				() => tcs.TrySetException( new InvalidOperationException( "Sequence contains no elements." ) ) );
			return tcs.Task;
		}

		static void SetCanceled<T>( TaskCompletionSource<T> tcs, CancellationToken ct, bool isExceptionCanceled ) {
			if( isExceptionCanceled ) tcs.TrySetCanceled( ct );
			else tcs.TrySetException( new OperationCanceledException( ct ) );
		}
	}
}
