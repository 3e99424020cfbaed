/*
 * Pairs a disposable or action with an ObjectStackTraceCounter entry, so each live instance stays
 * counted by its creation stack until it is disposed.
 */
using System;
using System.Reactive.Disposables;

namespace GeneratedCommon.Diagnostics {
	public static class TracedDisposable {
		public static IDisposable Create( IDisposable disposable ) => new CompositeDisposable( disposable, ObjectStackTraceCounter.CountUp() );
		public static IDisposable Create( Action disposableAction ) => new CompositeDisposable( Disposable.Create( disposableAction ), ObjectStackTraceCounter.CountUp() );
	}
}
