/*
 * Runs registered page groups one after another. Each run creates the group's navigator, publishes
 * it, and awaits its RunAsync. The key of the returned GroupTransition picks the next group, and a
 * null result stops the loop. Start(ct) stores the token that every run uses, including runs later
 * begun with Start(item, stateId), and begins at the first group added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using TaskNavigation.Navigation;

namespace TaskNavigation.GroupNavigation
{
	/// <summary>
	/// 画面のグループを順に実行します（グループの遷移結果のキーで次のグループを選びます）
	/// </summary>
	public class PageGroupNavigator
	{
		public class Item
		{
			public string Key { get; }
			public Type ViewModelType { get; }
			internal Func<IPageNavigatorBase> CreateNavigator { get; }

			internal Item(string key, Type viewModelType, Func<IPageNavigatorBase> createNavigator)
			{
				Key = key;
				ViewModelType = viewModelType;
				CreateNavigator = createNavigator;
			}
		}

		private readonly List<Item> _items = new List<Item>();
		private readonly Subject<IPageNavigatorBase> _pageNavigatorCreated = new Subject<IPageNavigatorBase>();
		private CancellationToken _ct;

		/// <summary>
		/// グループのナビゲーターが作られた際に呼ばれます
		/// </summary>
		public IObservable<IPageNavigatorBase> PageNavigatorCreated => _pageNavigatorCreated;

		/// <summary>
		/// 実行中のグループのキー
		/// </summary>
		public string CurrentGroupKey { get; private set; }

		/// <summary>
		/// グループを登録します（最初に登録したグループから開始します）
		/// </summary>
		/// <param name="key">GroupTransition.Key で指定するキー</param>
		/// <param name="viewModelType">グループのビューモデルの型</param>
		/// <param name="createNavigator">グループを実行するたびに呼ばれます</param>
		public void Add(string key, Type viewModelType, Func<IPageNavigatorBase> createNavigator)
		{
			_items.Add(new Item(key, viewModelType, createNavigator));
		}

		public Item FindItem(Type viewModelType) => _items.FirstOrDefault(x => x.ViewModelType == viewModelType);

		public void Start(CancellationToken ct)
		{
			_ct = ct;
			Start(_items.First(), null);
		}

		public void Start(Item item, int? stateId)
		{
			// The run is not awaited: FireAndForget reports a fault to Application.Current and
			// swallows a cancellation.
			RunAsync(item, stateId).FireAndForget();
		}

		private async Task RunAsync(Item item, int? stateId)
		{
			// A given state id becomes a one-entry stack for the first group; without one, no
			// stack is passed.
			var stateStack = stateId != null ? new[] { stateId.Value } : null;
			try
			{
				while (item != null)
				{
					CurrentGroupKey = item.Key;
					var navigator = item.CreateNavigator();
					_pageNavigatorCreated.OnNext(navigator);
					var result = await navigator.RunAsync(stateStack, _ct);
					// Only the first group run gets the starting state; every later group starts
					// with no stack.
					stateStack = null;
					// First throws InvalidOperationException when no group was added with the
					// returned key, which ends the run and is reported through FireAndForget.
					item = result != null ? _items.First(x => x.Key == result.Key) : null;
				}
			}
			finally
			{
				// Cleared however the loop ends, so a finished or failed run leaves no group key
				// behind.
				CurrentGroupKey = null;
			}
		}
	}
}
