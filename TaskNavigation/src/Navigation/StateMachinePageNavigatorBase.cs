/*
 * Adds a state machine on top of PageNavigatorBase. Derived classes register int states with
 * AddState inside Initialize. RunAsyncInternal then runs the machine from the given state stack
 * until it reaches Close, copying each new stack into StateStack. A state can call
 * RunAsync<TPage>, which reuses the current page if it is already a TPage and navigates otherwise,
 * switches the page's state, and awaits a Transition. That Transition races a common transition
 * when the subclass supplies one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskNavigation.Behaviours;
using TaskStateMachine;
using GeneratedCommon.Tasks;
using SystemAsync;

namespace TaskNavigation.Navigation
{
	/// <summary>
	/// PageNavigatorBaseにStateMachineによる遷移を実装するクラスの基底クラスです
	/// </summary>
	public abstract class StateMachinePageNavigatorBase : PageNavigatorBase
	{
		/// <summary>
		/// State id handed to the state machine as the end state, so 0 is not available for other
		/// states.
		/// </summary>
		public const int Close = 0;

		/// <summary>
		/// 派生クラスでステートを追加する処理を実装します
		/// </summary>
		protected abstract void Initialize();


		protected override Task<GroupTransition> RunAsyncInternal(IEnumerable<int> stateStack, CancellationToken ct)
		{
			// Subscribed before Initialize and the run, so StateStack follows every stack change
			// from the first state onward.
			_sm.StateChanged.Subscribe(stack => StateStack = stack);
			Initialize();
			// GetInitialState lets subclasses rewrite the starting stack; by default the stack
			// passed to RunAsync is used unchanged.
			return _sm.RunAsync(ct, GetInitialState(stateStack), Close, SynchronizationContext);
		}


		protected virtual IEnumerable<int> GetInitialState(IEnumerable<int> stateStack) => stateStack;


		/// <summary>
		/// 遷移状態を追加します
		/// </summary>
		/// <param name="stateId"></param>
		/// <param name="transition"></param>
		protected void AddState(int stateId, StateMachine.TransitionFunc transition)
		{
			_sm.Add(stateId, transition);
		}


		/// <summary>
		/// 指定した画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="transition"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected async Task<TransitionKey> RunAsync<TPage>(object dataContext,
															int? stateId,
															Func<TPage, Transition> transition,
															CancellationToken ct)
			where TPage : PageViewBase
		{
			TPage page;

			// If the current page is already a TPage, no navigation happens and dataContext is not
			// applied to the page; only its state changes, through ChangeStateAsync.
			if (CurrentPage != null && CurrentPage is TPage p)
			{
				page = p;
			}
			else
			{
				page = await NavigateAsync<TPage>(dataContext, ct);
			}

			// A null stateId, which the overloads without one pass, is forwarded as it is.
			await page.ChangeStateAsync(stateId);

			var pageTransition = transition.Invoke(page);
			/* ステート変更による遷移を優先する */
			var commonTransition = GetCommonTransition(dataContext, this);
			// With a common transition, First receives both Transit functions and a source made
			// from ct, and the resulting key is returned. Without one, only the page's transition
			// runs on ct.
			var res = commonTransition != null ? ct.ToCancellationTokenSourceOneWay().First(pageTransition.Transit, commonTransition.Transit) : pageTransition.Transit(ct);
			return await res;
		}


		/// <summary>
		/// 画面遷移に共通する遷移が存在する場合は派生クラスでオーバーライドして返却します
		/// </summary>
		/// <param name="dataContext"></param>
		/// <param name="pageNavigator"></param>
		/// <returns></returns>
		protected virtual Transition GetCommonTransition(object dataContext, StateMachinePageNavigatorBase pageNavigator) => null;


		/// <summary>
		/// 指定した画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="transition"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected Task<TransitionKey> RunAsync<TPage>(object dataContext,
													   Func<TPage, Transition> transition,
													   CancellationToken ct)
			where TPage : PageViewBase
			=> RunAsync(dataContext, null, transition, ct);


		/// <summary>
		/// 指定した画面で重ねて表示する画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="func"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected Task<TransitionKey> RunInPageAsync<TPage>(object dataContext, AsyncFunc<TransitionKey> func, CancellationToken ct)
			where TPage : PageViewBase
		{
			var transition = new Transition();
			// A null key from func becomes TransitionKey.PageBack, so an overlay that returns
			// nothing goes back.
			transition.Add(Transition.Item(async ci => await func.Invoke(ci) ?? TransitionKey.PageBack));
			return RunAsync<TPage>(dataContext, null, _ => transition, ct);
		}


		/// <summary>
		/// 指定した画面で重ねて表示する画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="transition"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected Task<TransitionKey> RunInPageAsync<TPage>(object dataContext, Func<TPage, Transition> transition, CancellationToken ct)
			where TPage : PageViewBase
			=> RunAsync(dataContext, null, transition, ct);


		StateMachine _sm = new StateMachine();
	}
}
