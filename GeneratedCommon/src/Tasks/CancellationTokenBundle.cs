using System.Collections.Generic;
using System.Threading;

namespace GeneratedCommon.Tasks {
	/// <summary>
	/// Tokens by kind, e.g. new CancellationTokenBundle&lt;DialogCloseMode&gt; { [DialogCloseMode.Easing] = ct }; a kind not given is None.
	/// </summary>
	public class CancellationTokenBundle<T> {
		readonly Dictionary<T, CancellationToken> _tokens = new Dictionary<T, CancellationToken>();

		public CancellationToken this[T kind] {
			get => _tokens.TryGetValue( kind, out var ct ) ? ct : CancellationToken.None;
			set => _tokens[kind] = value;
		}
	}
}
