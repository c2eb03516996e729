/*
 * Declares a cancellable future tied to a FutureBehaviour. It can be forced to complete, and it
 * takes listener callbacks that receive the future itself.
 */
using System;

namespace Assets.game.behaviours.future {

    public interface IFuture {

        FutureBehaviour Object { get; }

        bool IsCancelled { get; }

        bool IsDone { get; }

        void ForceComplete();

        void Cancel();

        void AddListener(Action<IFuture> future);

        void RemoveListener(Action<IFuture> future);
    }
}
