using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GeneratedCommon.Tasks {
	public static class CancellationTokenSourceExtensions {
		/// <summary>
		/// Starts every function with the source's token and gives the result of the first to end;
		/// the source is then cancelled, which stops the others.
		/// </summary>
		public static async Task<T> First<T>( this CancellationTokenSource cts, params Func<CancellationToken, Task<T>>[] funcs ) {
			var tasks = funcs.Select( f => f( cts.Token ) ).ToArray();
			try {
				return await await Task.WhenAny( tasks );
			}
			finally {
				cts.Cancel();
			}
		}
	}
}
