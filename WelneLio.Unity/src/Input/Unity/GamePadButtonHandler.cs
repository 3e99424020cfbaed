/*
 * Turns a press of a named input-manager button into a Unit event on ButtonDown, checked by
 * polling in Update once per frame. A press is published only when someone is subscribed and
 * accepts returns true in that frame.
 */
using System;
using System.Reactive;
using UnityEngine;

namespace WelneLio.Input.Unity
{
    public class GamePadButtonHandler : IUpdatable
    {
        public IObservable<Unit> ButtonDown { get { return _buttonDown; } }

        private readonly string buttonName;

        public bool IsDisposed { get; set; }

        private System.Reactive.Subjects.Subject<Unit> _buttonDown = new System.Reactive.Subjects.Subject<Unit>();

        private readonly Func<bool> _accepts;

        public GamePadButtonHandler(string buttonName, Func<bool> accepts)
        {
            this.buttonName = buttonName;
            _accepts = accepts;
        }

        public void Update()
        {
            // GetButtonDown is true only in the frame the button went down, so a press in a frame
            // without an Update call is lost.
            if (UnityEngine.Input.GetButtonDown(buttonName))
            {
                if (!_buttonDown.HasObservers) return;
                if (!_accepts()) return;

                _buttonDown.OnNext(Unit.Default);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
