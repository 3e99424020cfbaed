// Stand-in for UniRx (UniRx.Triggers.ObservableStateMachineTrigger), built on System.Reactive; not the real thing.
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx.Triggers
{
    /// <summary>A StateMachineBehaviour that publishes the states its animator enters and leaves.</summary>
    public class ObservableStateMachineTrigger : StateMachineBehaviour
    {
        /// <summary>
        /// In this stub OnStateInfo carries only the state info, whereas in UniRx it also exposes
        /// the Animator and the layer index.
        /// </summary>
        public class OnStateInfo
        {
            public AnimatorStateInfo StateInfo { get; private set; }

            public OnStateInfo(AnimatorStateInfo stateInfo)
            {
                StateInfo = stateInfo;
            }
        }

        private Subject<OnStateInfo> onStateEnter;
        private Subject<OnStateInfo> onStateExit;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            onStateEnter?.OnNext(new OnStateInfo(stateInfo));
        }

        public IObservable<OnStateInfo> OnStateEnterAsObservable()
        {
            return onStateEnter ?? (onStateEnter = new Subject<OnStateInfo>());
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            onStateExit?.OnNext(new OnStateInfo(stateInfo));
        }

        public IObservable<OnStateInfo> OnStateExitAsObservable()
        {
            return onStateExit ?? (onStateExit = new Subject<OnStateInfo>());
        }
    }
}
