/*
 * Abstract base for loadable resources that report progress through IProgress. Subclasses
 * implement loading, unloading and the progress values. RaiseUnloadEvent tells subscribers that an
 * unload is being attempted; ProgressChecker uses this to stop tracking the resource.
 */
using System;
using UnityEngine;

namespace Assets.game.bundles
{
    public abstract class GameResource : IProgress
    {
        protected repositories.Repositories _repositories;
        protected bool _async;
        private TryUnloadDelegate tryUnloadEvent;

        public string Id { get; set; }

        public string Name { get; protected set; }

        public abstract void LoadWWW();
        public abstract void TryUnload();

        public delegate void TryUnloadDelegate(GameResource gameResource);

        protected GameResource(repositories.Repositories repositories)
        {
            _repositories = repositories;
        }

        /// <summary>
        /// Leaves _repositories null, for subclasses that do not use it.
        /// </summary>
        protected GameResource()
        {
        }

        public event TryUnloadDelegate TryUnloadEvent
        {
            add
            {
                lock (this)
                {
                    tryUnloadEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    tryUnloadEvent -= value;
                }
            }
        }

        /// <summary>
        /// Public so subclasses can raise it from TryUnload; CompositeResource calls it on every
        /// TryUnload, not only on the final one.
        /// </summary>
        public void RaiseUnloadEvent()
        {
            if (tryUnloadEvent != null)
            {
                tryUnloadEvent(this);
            }
        }

        protected abstract void OnFinalUnload();

        protected abstract void OnTryUnload();

        public abstract bool IsComplete { get; protected set; }
        public abstract float LoadingProgress { get; }
        public abstract float UnpackProgress { get; }
    }
}
