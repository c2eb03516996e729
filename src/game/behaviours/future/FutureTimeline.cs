/*
 * Holds the futures that are still running and cancels them all on Stop; each future removes
 * itself from the list when it ends.
 */
using System.Collections.Generic;

namespace Assets.game.behaviours.future {
    public class FutureTimeline {

        private readonly List<IFuture> _futures = new List<IFuture>();

        public bool IsEmpty {
            get { return _futures.Count == 0; }
        }

        public void AddFuture(IFuture future) {
            if (future.IsDone || future.IsCancelled) {
                return;
            }
            _futures.Add(future);
            future.AddListener(InnerRemoveFuture);
        }

        private void InnerRemoveFuture(IFuture future) {
            _futures.Remove(future);
            future.RemoveListener(InnerRemoveFuture);
        }

        /// <summary>
        /// Unsubscribing before Cancel keeps the end callback from removing items while the loop
        /// iterates.
        /// </summary>
        public void Stop() {
            foreach (var future in _futures) {
                future.RemoveListener(InnerRemoveFuture);
                future.Cancel();
            }
            _futures.Clear();
        }

    }
}
