using System;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;

namespace BrateVo.Bcl {
	public static class TaskRxInterop {
		/// <summary>
		/// The first value of the sequence as a task; the same as ObservableTaskExtensions.ToFirstTask.
		/// </summary>
		public static Task<T> ToFirstTask<T>( IObservable<T> source, CancellationToken ct ) => source.ToFirstTask( ct );
	}
}
