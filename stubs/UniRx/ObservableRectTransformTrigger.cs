// Stand-in for UniRx (UniRx.Triggers.ObservableRectTransformTrigger and its extension), built on System.Reactive; not the real thing.
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx.Triggers
{
    /// <summary>A script that publishes the engine's OnRectTransformDimensionsChange message of its object.</summary>
    public class ObservableRectTransformTrigger : MonoBehaviour
    {
        private Subject<Unit> onRectTransformDimensionsChange;

        private void OnRectTransformDimensionsChange()
        {
            onRectTransformDimensionsChange?.OnNext(Unit.Default);
        }

        public IObservable<Unit> OnRectTransformDimensionsChangeAsObservable()
        {
            return onRectTransformDimensionsChange ?? (onRectTransformDimensionsChange = new Subject<Unit>());
        }

        private void OnDestroy()
        {
            onRectTransformDimensionsChange?.OnCompleted();
        }
    }

    public static class ObservableTriggerExtensions
    {
        /// <summary>Raised when the component's RectTransform changes its dimensions (adds the trigger to the object once).</summary>
        public static IObservable<Unit> OnRectTransformDimensionsChangeAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            var trigger = component.GetComponent<ObservableRectTransformTrigger>()
                ?? component.gameObject.AddComponent<ObservableRectTransformTrigger>();
            return trigger.OnRectTransformDimensionsChangeAsObservable();
        }
    }
}
