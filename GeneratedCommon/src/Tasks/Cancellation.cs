/*
 * Links cancellation tokens and gives CancellationTokenSource a cancel-then-dispose ownership.
 * PropagateTo and the OneWay and Merge methods forward cancellation from tokens into a source,
 * with no link back. ToTask turns a token into a task that ends when the token fires. Canceler and
 * SerialCanceler own a source and cancel and dispose it when released. SerialCanceler keeps one
 * current source, so each Enter cancels the previous scope.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GeneratedCommon.Tasks {
	/// <summary>
	/// CancellationExtensions
	/// </summary>
	public static class CancellationExtensions {
		public static void PropagateTo( this CancellationToken source, CancellationTokenSource target ) {
			// CancellationToken.None can never fire, so no registration is made for it.
			if( source != CancellationToken.None ) {
				var ctr = source.Register( () => target.Cancel() );
				// Once target is cancelled, the registration on source is disposed, so source
				// stops holding target.
				target.Token.Register( () => ctr.Dispose() );
			}
		}

		public static void PropagateTo<T>( this CancellationToken source, T target ) where T : IDisposable {
			if( source != CancellationToken.None ) {
				var ctr = new CancellationTokenRegistration();
				// The callback disposes target and then its own registration.
				ctr = source.Register( () => {
					target.Dispose();
					ctr.Dispose();
				} );
			}
		}

		public static CancellationTokenSource ToCancellationTokenSourceOneWay( this CancellationToken ct ) {
			var cts = new CancellationTokenSource();
			ct.PropagateTo( cts );
			return cts;
		}

		public static CancellationTokenSource ToCancellationTokenSourceOneWay( this IEnumerable<CancellationToken> ctList ) {
			var cts = new CancellationTokenSource();
			foreach( var ct in ctList ) ct.PropagateTo( cts );
			return cts;
		}

		/// <summary>
		/// Neither input token is changed; the returned source cancels when either one fires.
		/// </summary>
		public static CancellationTokenSource Merge( this CancellationToken t1, CancellationToken t2 ) => new CancellationToken[] { t1, t2 }.ToCancellationTokenSourceOneWay();

		/// <summary>
		/// An already cancelled token gives a completed task; otherwise the task completes with
		/// default when the token fires, never as cancelled.
		/// </summary>
		public static Task ToTask( this CancellationToken ct ) => ct.IsCancellationRequested ? Task.CompletedTask : ToTask<object>( ct );
		public static async Task<T> ToTask<T>( this CancellationToken ct ) {
			if( ct.IsCancellationRequested ) return default( T );
			var tcs = new TaskCompletionSource<T>();
			using( ct.Register( () => tcs.TrySetResult( default( T ) ) ) ) {
				return await tcs.Task;
			}
		}

		static Task FromCanceled( CancellationToken ct ) {
			return Task.FromCanceled(ct);
		}

		public static Task ToTaskWithCanceled( this CancellationToken ct ) => ct.IsCancellationRequested ? FromCanceled( ct ) : ToTaskWithCanceled<object>( ct );

		/// <summary>
		/// Unlike ToTask, both an already cancelled token and a later cancellation end this task as
		/// cancelled.
		/// </summary>
		public static async Task<T> ToTaskWithCanceled<T>( this CancellationToken ct ) {
			ct.ThrowIfCancellationRequested();
			var tcs = new TaskCompletionSource<T>();
			using( ct.Register( () => tcs.TrySetCanceled() ) ) {
				return await tcs.Task;
			}
		}

		// CancellationTokenSource.ToCanceler(); のように簡易的に初期化/Disposeできる型
		public static void CancelAndDispose( this CancellationTokenSource cts ) {
			cts.Cancel();
			cts.Dispose();
		}

		public struct Canceler : IDisposable {  // must struct
			CancellationTokenSource _cts;

			public bool IsDisposed => _cts == null;

			public CancellationToken Token {
				get {
					try {
						// A source disposed elsewhere makes Token throw, so a pre-cancelled token
						// is returned instead, as after Dispose.
						return _cts?.Token ?? new CancellationToken( true );
					} catch( ObjectDisposedException ) {
						return new CancellationToken( true );
					}
				}
			}

			public Canceler( CancellationTokenSource cts ) => _cts = cts;

			public void Dispose() {
				// Interlocked.Exchange lets only the first Dispose on this storage cancel the
				// source, even under concurrent calls.
				var cts = Interlocked.Exchange( ref _cts, null );
				if( cts == null ) return;
				try {
					cts.Cancel();
					cts.Dispose();
				} catch( ObjectDisposedException ) { }
			}


		}

		// Canceler
		public static Canceler ToCanceler( this CancellationTokenSource cts ) => new Canceler( cts );

		public static IDisposable Register<T>( this CancellationToken ct, TaskCompletionSource<T> tcs ) {
			// With no tcs, or with None, there is nothing to link, so an empty disposable is
			// returned.
			if( tcs != null && ct != CancellationToken.None ) return ct.Register(() => tcs.TrySetCanceled() );
			else return Disposable.Empty;
		}
	}

	public class SerialCanceler : IDisposable {
		CancellationTokenSource _cts;

		public bool IsDisposed => _cts == null;


		public Releaser Enter() => Enter( new CancellationTokenSource() );

		public Releaser Enter( params CancellationToken[] tokens ) => Enter( CancellationTokenSource.CreateLinkedTokenSource( tokens ) );

		private Releaser Enter( CancellationTokenSource cts ) {
			// Swapping in the new source and then cancelling the old one ends the previous scope's
			// token as the new scope starts.
			var oldcts = Interlocked.Exchange( ref _cts, cts );
			oldcts?.CancelAndDispose();
			return new Releaser( this, cts );
		}

		// 以下２つは struct でメソッドローカル変数で利用する場合だけ考慮する
		// あらかじめ前のTokenを把握しておき cancel した自分のtokenと前の値が異なっていない場合はキャンセルする
		private void LeaveIf( CancellationTokenSource previousToken ) {
			// Clears the current source only if it is still the one this releaser owns; otherwise
			// a newer Enter has already replaced and cancelled it.
			var cts = Interlocked.CompareExchange( ref _cts, null, previousToken );
			if( cts == null || cts != previousToken ) return;
			cts.CancelAndDispose();
		}

		public void Dispose() {
			var cts = Interlocked.Exchange( ref _cts, null );
			cts?.CancelAndDispose();
		}

		public struct Releaser : IDisposable {
			private readonly SerialCanceler _canceler;
			private CancellationTokenSource _token;

			public CancellationToken Token {
				get {
					try {
						return _token?.Token ?? new CancellationToken(true);
					} catch( ObjectDisposedException ) {
						_token = null;
						return new CancellationToken( true );  // 終了しちゃってるからとりあえずこれを返す
					}
				}
			}

			internal Releaser( SerialCanceler canceler, CancellationTokenSource token ) => (_canceler, _token) = (canceler, token);

			public void Dispose() {
				if( _token == null ) return;
				// Clearing _token afterwards makes a second Dispose on this copy do nothing.
				_canceler.LeaveIf( _token );
				_token = null;
			}
		}


	}
}
