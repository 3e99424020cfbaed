/*
 * Page view that plays optional load and state-change coroutines and hands navigation requests to
 * whoever awaits them. A request raised with no subscriber is held in a single pending slot until
 * AwaitNavigatedTo consumes it.
 */
using System;
using System.Collections;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using WelneLio;
using WelneLio.UI.Controls;
using TaskNavigation.Navigatables;
using TaskNavigation.Navigation;
using TaskStateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaskNavigation.Behaviours
{
	public class PageViewBase : NavigatableViewBase
	{
		/// <summary>
		/// Without an iterator the task completes immediately; otherwise it finishes when the
		/// coroutine ends.
		/// </summary>
		internal Task LoadedAsync() => LoadedIterator != null ? TaskHelper.StartCoroutine(LoadedIterator, null) : Task.CompletedTask;
		protected virtual IEnumerator LoadedIterator => null;

		public PageViewBase()
		{

		}

		internal Task ChangeStateAsync(int? stateId)
		{
			var iterator = ChangeStateIterator(stateId);
			return iterator != null ? TaskHelper.StartCoroutine(iterator, null) : Task.CompletedTask;
		}

		protected virtual IEnumerator ChangeStateIterator(int? stateId) => null;

		public IObservable<TransitionKey> NavigatedTo => _navigatedTo;
		private Subject<TransitionKey> _navigatedTo = new Subject<TransitionKey>();

		/// <summary>
		/// With no observer the key is stored, and a second unobserved call overwrites the first.
		/// </summary>
		protected void NavigateTo(TransitionKey key)
		{
			if (_navigatedTo.HasObservers)
				_navigatedTo.OnNext(key);
			else
				_transitionKey = key;
		}

		public Task<TransitionKey> AwaitNavigatedTo(CancellationToken ct)
		{
			// A pending key is returned once and the slot reset to None. Otherwise the task waits
			// for the first non-None key or cancellation.
			if (_transitionKey != TransitionKey.None)
			{
				var key = _transitionKey;
				_transitionKey = TransitionKey.None;

				return Task.FromResult(key);
			}

			return _navigatedTo.Where(x => x != TransitionKey.None).ToFirstTask(ct);
		}

		private TransitionKey _transitionKey = TransitionKey.None;
	}
}
