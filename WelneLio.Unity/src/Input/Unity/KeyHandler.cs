/*
 * Publishes a Unit on KeyUp in the frame the given key is released, checked by polling in Update.
 * A release is dropped when nobody is subscribed or accepts returns false.
 */
using System;
using System.Reactive;
using UnityEngine;

namespace WelneLio.Input.Unity
{
    /// <summary>
    /// キー入力監視用のハンドラ
    /// </summary>
    public class KeyHandler : IUpdatable
    {
        public IObservable<Unit> KeyUp => _keyUp;

        public bool IsDisposed { get; set; }

        private System.Reactive.Subjects.Subject<Unit> _keyUp = new System.Reactive.Subjects.Subject<Unit>();

        private readonly KeyCode _code;
        private readonly Func<bool> _accepts;

        public KeyHandler(KeyCode code, Func<bool> accepts)
        {
            _code = code;
            _accepts = accepts;
        }

        public void Update()
        {
            if (UnityEngine.Input.GetKeyUp(_code))
            {
                // Observers are checked first, so accepts is not evaluated while nothing listens.
                if (!_keyUp.HasObservers) return;
                if (!_accepts()) return;

                _keyUp.OnNext(Unit.Default);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
