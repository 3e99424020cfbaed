using System;
using System.Threading.Tasks;
using GeneratedCommon.ApplicationModel;

namespace GeneratedCommon.Tasks {
	public static class FireAndForgetExtensions {
		/// <summary>
		/// Lets the task run on; its fault (not its cancellation) goes to Application.Current.ReportUnhandledException.
		/// </summary>
		public static async void FireAndForget( this Task task ) {
			try {
				await task;
			}
			catch( OperationCanceledException ) {
			}
			catch( Exception ex ) {
				Application.Current.ReportUnhandledException( ex );
			}
		}

		/// <summary>
		/// Calls action once the task has succeeded, without waiting for it.
		/// </summary>
		public static void Fire( this Task task, Action<Task> action ) => task.OnSuccess( () => action( task ) ).FireAndForget();

		public static void OnNext( this IObserver<Null> observer ) => observer.OnNext( null );
	}
}
