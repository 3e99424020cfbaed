/*
 * Lets callers enumerate a possibly null sequence as an empty one.
 */
using System.Collections.Generic;
using System.Linq;

namespace OcRx {
	public static class EnumerableEx {
		public static IEnumerable<T> EmptyIfNull<T>( this IEnumerable<T> source ) => source ?? Enumerable.Empty<T>();
	}
}
