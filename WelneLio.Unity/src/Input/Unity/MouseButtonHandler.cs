/*
 * Publishes a Unit on MouseUp in the frame the given mouse button is released, checked by polling
 * in Update. Nothing is sent without subscribers or when accepts returns false.
 */
using System;
using System.Reactive;
using UnityEngine;

namespace WelneLio.Input.Unity
{
    public class MouseButtonHandler : IUpdatable
    {
        public IObservable<Unit> MouseUp { get { return _mouseUp; } }

        public bool IsDisposed { get; set; }

        private System.Reactive.Subjects.Subject<Unit> _mouseUp = new System.Reactive.Subjects.Subject<Unit>();

        private readonly int _button;
        private readonly Func<bool> _accepts;

        /// <summary>
        /// button uses Unity's numbering for GetMouseButtonUp: 0 is the left button, 1 the right
        /// and 2 the middle.
        /// </summary>
        public MouseButtonHandler(int button, Func<bool> accepts)
        {
            _button = button;
            _accepts = accepts;
        }

        public void Update()
        {
            if (UnityEngine.Input.GetMouseButtonUp(_button))
            {
                if (!_mouseUp.HasObservers) return;
                if (!_accepts()) return;

                _mouseUp.OnNext(Unit.Default);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
