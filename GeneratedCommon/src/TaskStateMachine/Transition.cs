using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;

namespace TaskStateMachine {
	/// <summary>
	/// Where a state leads: to a state of the machine, back to the previous state, or (GroupTransition) out of the machine.
	/// </summary>
	public class TransitionKey {
		/// <summary>No transition: the state runs again.</summary>
		public static readonly TransitionKey None = new TransitionKey();

		/// <summary>Back to the state before the current one; past the first, the machine ends.</summary>
		public static readonly TransitionKey PageBack = new TransitionKey();

		public int? StateId { get; }

		TransitionKey() { }

		protected TransitionKey( int? stateId ) {
			StateId = stateId;
		}

		public static TransitionKey To( int stateId ) => new TransitionKey( stateId );
	}

	/// <summary>
	/// Ends the machine and names the group to go to next.
	/// </summary>
	public class GroupTransition : TransitionKey {
		public string Key { get; }

		public GroupTransition( string key ) : base( null ) {
			Key = key;
		}
	}

	/// <summary>
	/// The ways out of a state, of which the first to give a key wins.
	/// </summary>
	public class Transition {
		readonly List<Func<CancellationToken, Task<TransitionKey>>> _items = new List<Func<CancellationToken, Task<TransitionKey>>>();

		public static Func<CancellationToken, Task<TransitionKey>> Item( Func<CancellationToken, Task<TransitionKey>> item ) => item;

		public void Add( Func<CancellationToken, Task<TransitionKey>> item ) => _items.Add( item );

		public Task<TransitionKey> Transit( CancellationToken ct ) => ct.ToCancellationTokenSourceOneWay().First( _items.ToArray() );
	}
}
