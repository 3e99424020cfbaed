using System;
using System.Threading.Tasks;

namespace GeneratedCommon.Tasks {
	/// <summary>
	/// Continuations that run only when the task succeeded; a fault or cancellation passes through.
	/// </summary>
	public static class TaskContinuationExtensions {
		public static async Task<TResult> OnSuccess<T, TResult>( this Task<T> task, Func<T, TResult> func ) => func( await task );

		public static async Task OnSuccess<T>( this Task<T> task, Action<T> action ) => action( await task );

		public static async Task OnSuccess( this Task task, Action action ) {
			await task;
			action();
		}

		public static async Task<TResult> OnSuccess<TResult>( this Task task, Func<TResult> func ) {
			await task;
			return func();
		}

		public static async Task OnSuccessWithTask<T>( this Task<T> task, Func<T, Task> func ) => await func( await task );
	}
}
