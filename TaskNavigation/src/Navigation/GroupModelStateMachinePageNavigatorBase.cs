using System;
using System.Threading;
using System.Threading.Tasks;
using TaskNavigation.Behaviours;
using TaskStateMachine;
using SystemAsync;

namespace TaskNavigation.Navigation
{
	public abstract class GroupModelStateMachinePageNavigatorBase<TGroupModel> : StateMachinePageNavigatorBase
	{
		protected TGroupModel GroupModel { get; }


		protected GroupModelStateMachinePageNavigatorBase(TGroupModel model)
		{
			GroupModel = model;
		}


		/// <summary>
		/// 指定したグループモデルで指定した画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="transition"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected Task<TransitionKey> RunAsync<TPage>(Func<TPage, Transition> transition, CancellationToken ct)
			where TPage : PageViewBase
			=> RunAsync(GroupModel, transition, ct);


		/// <summary>
		/// 指定したグループモデルで重ねて表示する画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="func"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected Task<TransitionKey> RunInPageAsync<TPage>(AsyncFunc<TransitionKey> func, CancellationToken ct)
			where TPage : PageViewBase
			=> RunInPageAsync<TPage>(GroupModel, func, ct);


		/// <summary>
		/// 指定したグループモデルで重ねて表示する画面へ遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="transition"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected Task<TransitionKey> RunInPageAsync<TPage>(Func<TPage, Transition> transition, CancellationToken ct)
			where TPage : PageViewBase
			=> RunInPageAsync(GroupModel, transition, ct);
	}
}
