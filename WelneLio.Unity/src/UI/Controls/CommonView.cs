/*
 * Exposes pointer clicks on this object as an observable stream; each click pushes one Unit to the
 * current subscribers only, with no replay to later ones.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.EventSystems;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// クリック可能なビュー（ボタン）
    /// </summary>
    public class CommonView : MonoBehaviour, IPointerClickHandler
    {
        private readonly Subject<Unit> _click = new Subject<Unit>();

        public IObservable<Unit> Click => _click;

        public void OnPointerClick(PointerEventData eventData) => _click.OnNext(Unit.Default);
    }
}
