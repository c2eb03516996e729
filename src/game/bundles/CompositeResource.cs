using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.game.bundles
{
    /// <summary>
    /// A reference-counted resource. Each LoadWWW adds one to the count and each TryUnload takes
    /// one away. Final unload runs only when the count is zero after the decrement.
    /// </summary>
    public abstract class CompositeResource : GameResource
    {
        protected ProgressChecker _progressChecker = new ProgressChecker();
        public int _loadCounter { get; private set; }

        protected CompositeResource(RawNode rawNode, repositories.Repositories repositories)
            : base(repositories)
        {
            if (rawNode == null)
            {
                return;
            }
            Name = rawNode.GetString("name", string.Empty);
        }

        void IncLoadCounter()
        {
            _loadCounter += 1;
        }

        /// <summary>
        /// The count never goes below zero. An extra TryUnload at zero leaves it at zero, so the
        /// final unload repeats.
        /// </summary>
        void DecLoadCounter()
        {
            if (_loadCounter > 0)
            {
                _loadCounter -= 1;
            }
            if (_loadCounter == 0)
            {
                // IsComplete also serves as a "still loaded" flag. It is cleared once no holder
                // remains.
                IsComplete = false;
            }
        }

        public override void LoadWWW()
        {
            InnerLoadWWW(true);
        }

        public void LoadWWW(bool async)
        {
            InnerLoadWWW(async);
        }

        void InnerLoadWWW(bool async)
        {
            _async = async;
            // The count rises before loading starts, whether the load is async or not.
            IncLoadCounter();
            OnLoadWWW();
        }

        protected abstract void OnLoadWWW();

        public override bool IsComplete { get; protected set; }

        public override float LoadingProgress
        {
            get { return _progressChecker.LoadingProgress; }
        }

        public override float UnpackProgress
        {
            get { return _progressChecker.UnpackProgress; }
        }

        public override void TryUnload()
        {
            DecLoadCounter();
            RaiseUnloadEvent();
            OnTryUnload();
            // For example, two LoadWWW calls then two TryUnload calls, with the load having set
            // IsComplete: the first unload leaves a count of 1 and runs only OnTryUnload, and the
            // second reaches 0 and finally unloads.
            if (_loadCounter == 0)
            {
                _progressChecker.Drop();
                OnFinalUnload();
            }
        }

        protected abstract override void OnFinalUnload();

        protected abstract override void OnTryUnload();
    }
}
