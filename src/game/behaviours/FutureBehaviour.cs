/*
 * Base for behaviours driven by a Future, which calls OnStart, OnCancel and OnComplete. Attach
 * stores the future's ForceComplete so the behaviour can finish itself through Complete.
 */
using System;
using Assets.game.behaviours.future;

namespace Assets.game.behaviours
{
    public abstract class FutureBehaviour : ViewBehaviour
    {
        private Action _complete;

        public abstract void OnCancel();
        public abstract void OnStart();
        public abstract void OnComplete();

        public void Attach(Future future)
        {
            _complete = future.ForceComplete;
        }

        public void Detach()
        {
            _complete = null;
        }

        /// <summary>
        /// Runs the stored completion at most once; the delegate is cleared afterwards, and Future
        /// also detaches on finishing.
        /// </summary>
        public void Complete()
        {
            if (_complete != null)
            {
                _complete();
            }
            _complete = null;
        }

        public override void Dispose()
        {
            if (_disposed)
            {
                return;   
            }
            Detach();
            base.Dispose();
        }
    }
}
