using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using SystemAsync;

namespace TaskStateMachine {
	/// <summary>
	/// Runs numbered states, each an async function that gives the key of the next; the states passed through form a stack.
	/// </summary>
	public class StateMachine {
		public delegate Task<TransitionKey> TransitionFunc( CancellationToken ct );

		readonly Dictionary<int, TransitionFunc> _states = new Dictionary<int, TransitionFunc>();
		readonly List<int> _order = new List<int>();
		readonly Subject<IEnumerable<int>> _stateChanged = new Subject<IEnumerable<int>>();

		/// <summary>
		/// The stack of states (first the oldest), on each change.
		/// </summary>
		public IObservable<IEnumerable<int>> StateChanged => _stateChanged;

		public void Add( int stateId, TransitionFunc transition ) {
			_states.Add( stateId, transition );
			_order.Add( stateId );
		}

		/// <summary>
		/// Runs from the given stack (or the first state added) on the context until a state leads to closeState,
		/// back past the first state (result null) or out by a GroupTransition (the result).
		/// </summary>
		public async Task<GroupTransition> RunAsync( CancellationToken ct, IEnumerable<int> initialStack, int closeState, SynchronizationContext context ) {
			var stack = initialStack?.ToList() ?? new List<int> { _order.First() };
			while( stack.Count > 0 ) {
				ct.ThrowIfCancellationRequested();
				_stateChanged.OnNext( stack.ToArray() );
				var state = _states[stack[stack.Count - 1]];
				var key = context != null ? await context.PostAsync( () => state( ct ) ) : await state( ct );
				if( key is GroupTransition group ) return group;
				if( key == TransitionKey.PageBack ) stack.RemoveAt( stack.Count - 1 );
				else if( key.StateId == closeState ) stack.Clear();
				else if( key.StateId != null ) stack.Add( key.StateId.Value );
			}
			return null;
		}
	}
}
