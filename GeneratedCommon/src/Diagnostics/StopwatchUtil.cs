/*
 * Times a scope: the returned disposable writes the title and elapsed time to Debug output, and
 * null is returned when condition is false.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace GeneratedCommon.Diagnostics {
	public static class StopwatchUtil {
		public static IDisposable Start( string title, bool condition ) {
			if( !condition ) return null;
			var sw = new Stopwatch();
			sw.Start();
			return Disposable.Create( () => {
				sw.Stop();
				Debug.WriteLine( title + " " + sw.Elapsed );
			} );
		}
	}
}
