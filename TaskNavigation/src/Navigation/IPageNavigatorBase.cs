/*
 * Defines what a group's page navigator offers the group runner: the current page, async events
 * around each page's life, an error stream, and RunAsync, which gives the next group's transition.
 * NavigationEventArgs carries a page and its data context, plus the next group key when a group
 * ends. NavigationErrorArg pairs an exception with the key of the group it came from.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskStateMachine;
using SystemAsync;

namespace TaskNavigation.Navigation
{
	/// <summary>
	/// グループ内の画面遷移を行うナビゲーター
	/// </summary>
	public interface IPageNavigatorBase
	{
		object CurrentPage { get; }
		IAsyncEvent<NavigationEventArgs> NavigatedFrom { get; }
		IAsyncEvent<NavigationEventArgs> DataContextChanged { get; }
		IAsyncEvent<NavigationEventArgs> Loaded { get; }
		IAsyncEvent<NavigationEventArgs> Disposing { get; }
		IAsyncEvent<NavigationEventArgs> NavigatingTo { get; }
		IAsyncEvent<NavigationEventArgs> Destroying { get; }
		IObservable<NavigationErrorArg> Error { get; }

		/// <summary>
		/// グループの遷移を実行し、次のグループへの遷移（終了時はnull）を返します
		/// </summary>
		Task<GroupTransition> RunAsync(IEnumerable<int> stateStack, CancellationToken ct);
	}

	public class NavigationEventArgs : EventArgs
	{
		public object Page { get; }
		public object DataContext { get; }

		/// <summary>
		/// グループの終了時、次のグループのキー
		/// </summary>
		public string NewGroupKey { get; }

		/// <summary>
		/// newGroupKey defaults to null for events that do not end a group.
		/// </summary>
		public NavigationEventArgs(object page, object dataContext, string newGroupKey = null)
		{
			Page = page;
			DataContext = dataContext;
			NewGroupKey = newGroupKey;
		}
	}

	public class NavigationErrorArg
	{
		public Exception Exception { get; }
		public string GroupKey { get; }

		public NavigationErrorArg(Exception exception, string groupKey)
		{
			Exception = exception;
			GroupKey = groupKey;
		}
	}

	/// <summary>
	/// 画面遷移を続けられないエラー
	/// </summary>
	public class NavigationUnrecoverableException : Exception
	{
		public NavigationUnrecoverableException(string message, Exception innerException = null) : base(message, innerException) { }
	}
}
