using System;
using System.Threading.Tasks;

namespace SystemAsync {
	public struct NoThrowResult {
		public Exception Exception { get; }

		public NoThrowResult( Exception exception ) {
			Exception = exception;
		}
	}

	public static class TaskExtensions {
		/// <summary>
		/// Calls action with the task once it has ended, however it ended.
		/// </summary>
		public static async Task Then( this Task task, Action<Task> action ) {
			await Task.WhenAny( task );
			action( task );
		}

		/// <summary>
		/// Waits for the task and gives its exception instead of throwing it; a cancellation is no exception when ignoreCanceled.
		/// </summary>
		public static async Task<NoThrowResult> NoThrow( this Task task, bool ignoreCanceled ) {
			try {
				await task;
			}
			catch( OperationCanceledException ) when( ignoreCanceled ) {
			}
			catch( Exception ex ) {
				return new NoThrowResult( ex );
			}
			return default( NoThrowResult );
		}
	}
}
