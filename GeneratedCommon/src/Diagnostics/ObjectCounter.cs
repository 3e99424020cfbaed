/*
 * Keeps static counts of live instances per key, for diagnostics. ObjectCounter counts by type: an
 * instance counts up when constructed and down in its finalizer, and the static CountUp and
 * CountDown can also be called directly. ObjectStackTraceCounter counts by the hash of the
 * creation stack trace and keeps the first trace text seen for each hash, so counts can be traced
 * back to where objects were made. Both guard their dictionaries with a lock and return snapshot
 * arrays.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace GeneratedCommon.Diagnostics {
	/// <summary>
	/// generic counter for instances
	/// </summary>
	public class ObjectCounter {
		static Dictionary<Type, int> _objects = new Dictionary<Type, int>();

		private Type _type;

		public ObjectCounter( Type t = null ) {
			if( t == null ) {
				var st = new StackTrace();
				StackFrame[] stFrames = st.GetFrames();
				// With no type given, frame 0 is this constructor, so frame 1 is the caller, whose
				// declaring type is counted.
				var frame = stFrames.Skip( 1 ).First();
				t = frame.GetMethod().DeclaringType;
			}
			_type = t;
			CountUp( t );
		}

		~ObjectCounter() {
			CountDown( _type );
		}

		public static  IEnumerable<KeyValuePair<Type,int>> GetObjects() {
			lock( _objects ){
				return _objects.Where( x => x.Value != 0 ).ToArray();
			}
		}

		public static void CountUp( object x ) => CountUp( x.GetType() );

		public static void CountUp( Type t ) {
			lock( _objects ){
				_objects.TryGetValue( t, out int c );
				c++;
				_objects[ t ] = c;
			}
		}

		public static void CountDown( object x ) => CountDown( x.GetType() );

		private static void CountDown( Type t ) {
			lock( _objects ){
				_objects.TryGetValue( t, out int c );
				c--;
				// An entry that reaches zero is removed, so the map keeps only nonzero counts.
				if( c == 0 ) _objects.Remove( t );
				else _objects[ t ] = c;
			}
		}
	}

	/// <summary>
	/// instance counter with stack trace
	/// </summary>
	public class ObjectStackTraceCounter {
		static Dictionary<int, string> _stacktraces = new Dictionary<int, string>();
		static Dictionary<int, int> _counts = new Dictionary<int, int>();

		private IDisposable _disposable;

		public ObjectStackTraceCounter() {
			_disposable = CountUp();
		}

		~ObjectStackTraceCounter() {
			_disposable.Dispose();
		}

		public static string GetStackTrace( int hashCode ) {
			lock( _counts ) {
				return _stacktraces.TryGetValue( hashCode, out var st ) ? st : null;
			}
		}

		public static IEnumerable<KeyValuePair<int, int>> GetObjects() {
			lock( _counts ){
				return _counts.Where( x => x.Value != 0 ).ToArray();
			}
		}

		public static IDisposable CountUp() {
			var st = new StackTrace().ToString();
			// Different traces with the same hash share one count and keep the first trace text.
			var key = st.GetHashCode();
			lock( _counts ) {
				if( !_stacktraces.ContainsKey( key ) ) _stacktraces[ key ] = st;
				_counts.TryGetValue( key, out int c );
				c++;
				_counts[ key ] = c;
			}
			// The returned disposable counts this key down when disposed.
			return System.Reactive.Disposables.Disposable.Create( () => CountDown( key ) );
		}

		private static void CountDown( int key ) {
			lock( _counts ){
				_counts.TryGetValue( key, out int c );
				c--;
				if( c == 0 ) _counts.Remove( key );
				else _counts[ key ] = c;
			}
		}
	}
}
