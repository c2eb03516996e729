/*
 * Groups several futures into one that ends when all of its children have ended, whether each
 * completed or was cancelled. Children are tracked in a list, with OnFutureEnd subscribed to each.
 * Forcing or cancelling the group passes that action to every remaining child. Listeners fire once
 * when the group ends and are then dropped.
 */
using System;
using System.Collections.Generic;

namespace Assets.game.behaviours.future {

    public class CompositeFuture: IFuture {

        private readonly List<IFuture> _futures = new List<IFuture>();

        public FutureBehaviour Object { get { return null; } }
        
        public bool IsCancelled { get; private set; }
        
        public bool IsDone { get; private set; }

        /// <summary>
        /// Each child is unsubscribed before being forced, so its end notification cannot reach
        /// OnFutureEnd, change the list mid-loop or fire the group's handlers twice.
        /// </summary>
        public void ForceComplete() {
            if (IsCancelled || IsDone) {
                return;
            }
            IsDone = true;
            foreach (var future in _futures) {
                future.RemoveListener(OnFutureEnd);
                future.ForceComplete();
            }
            _futures.Clear();
            if (_handlers != null) {
                _handlers(this);
                _handlers = null;
            }
        }

        public void Cancel() {
            if (IsCancelled || IsDone) {
                return;
            }
            IsCancelled = true;
            foreach (var future in _futures) {
                future.RemoveListener(OnFutureEnd);
                future.Cancel();
            }
            _futures.Clear();
            if(_handlers != null)
            {
                _handlers(this);
                _handlers = null;
            }
        }

        /// <summary>
        /// Finished children are ignored, so the group can stay empty; an empty group never ends on
        /// its own and needs ForceComplete or Cancel.
        /// </summary>
        public void AddFuture(IFuture future) {
            if (IsDone || IsCancelled) {
                throw new Exception("Композитное будущее уже завершено");
            }
            if (future.IsDone || future.IsCancelled) {
                return;
            }
            _futures.Add(future);
            future.AddListener(OnFutureEnd);
        }

        public bool IsEmpty { get { return _futures.Count == 0; } }

        /// <summary>
        /// Example: with two children, the first end leaves one entry and returns; the second
        /// empties the list, sets IsDone and fires the handlers.
        /// </summary>
        private void OnFutureEnd(IFuture future) {
            _futures.Remove(future);
            future.RemoveListener(OnFutureEnd);
            if (!IsEmpty) {
                return;
            }
            IsDone = true;
            if(_handlers != null)
            {
                _handlers(this);
                _handlers = null;
            }
        }

        private event Action<IFuture> _handlers;

        public void AddListener(Action<IFuture> future) {
            _handlers += future;
        }

        public void RemoveListener(Action<IFuture> future) {
            _handlers -= future;
        }

        /// <summary>
        /// Every path that finishes the group also empties the child list, so resetting the flags
        /// and listeners is enough to start over.
        /// </summary>
        public void Reuse() {
            if (!IsDone && !IsCancelled) {
                throw new Exception("Композитное будущее нельзя переиспользовать если оно не завершено");
            }
            IsCancelled = false;
            IsDone = false;
            _handlers = null;

        }
    }
}
