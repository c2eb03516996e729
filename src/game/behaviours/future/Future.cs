/*
 * Ties one FutureBehaviour to a start and an end. Construction attaches the behaviour, and
 * starting runs its OnStart either at once or after a timer. The future ends once, through Cancel
 * or ForceComplete, which call OnCancel or OnComplete. Listeners are told of either ending and
 * then cleared. The behaviour is then detached, so its Complete no longer reaches this future.
 */
using System;
using Assets.game.behaviours;
using UnityEngine;

namespace Assets.game.behaviours.future {

    public class Future: IFuture {
        
        public bool IsCancelled { get; private set; }

        public bool IsDone { get; private set; }

        public FutureBehaviour Object { get; private set; }

        /// <summary>
        /// With autoStart false, this class never calls OnStart; the caller must start the
        /// behaviour itself.
        /// </summary>
        public Future(FutureBehaviour obj, bool autoStart = true) {
            Object = obj;
            Init();
            if(autoStart) {
                Object.OnStart();
            }
        }

        public Future(FutureBehaviour obj, float delay) {
            Object = obj;
            Init();
            // A delay approximately equal to zero starts the behaviour at once; otherwise OnStart
            // waits for the timer.
            if (Mathf.Approximately(delay, 0f)) {
                Object.OnStart();
            } else {
                _startTimer = Timer.Create(delay, OnStartTimerFinish, true);
            }
        }

        public static Future Create(FutureBehaviour future, float delay = 0f) {
            return new Future(future, delay);
        }

        /// <summary>
        /// Cancelling before a delayed start calls OnCancel even though OnStart never ran.
        /// </summary>
        public void Cancel() {
            if (IsCancelled || IsDone) {
                return;
            }
            IsCancelled = true;
            Object.OnCancel();
            if(_handlers != null)
            {
                _handlers(this);
            }
            _handlers = null;
            if (_startTimer != null) {
                _startTimer.Dispose();
            }
            _startTimer = null;
            Object.Detach();
        }

        public void ForceComplete() {
            if (IsCancelled || IsDone) {
                return;
            }
            IsDone = true;
            Object.OnComplete();
            if(_handlers != null)
            {
                _handlers(this);
            }
            _handlers = null;
            if(_startTimer != null)
            {
                _startTimer.Dispose();
            }
            _startTimer = null;
            Object.Detach();
        }

        private void Init() {
            Object.Attach(this);
        }

        #region IFuture lambda handlers

        private event Action<IFuture> _handlers;

        public void AddListener(Action<IFuture> future) {
            _handlers += future;
        }

        public void RemoveListener(Action<IFuture> future) {
            _handlers -= future;
        }
        #endregion

        private Timer _startTimer;

        private void OnStartTimerFinish() {
            Object.OnStart();
        }
    }
}
