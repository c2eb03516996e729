/*
 * Tracks a group of IProgress items and runs a callback once all of them report IsComplete. Adding
 * an item registers the checker in a static set. The static Process method, which must be called
 * repeatedly, tests each registered checker, then drops the finished ones and calls their
 * OnCompleteEvent. GameResource items are also watched through TryUnloadEvent, so an unloaded
 * resource stops counting. LoadingProgress and UnpackProgress average the items' values, and a
 * checker is itself an IProgress, so checkers can nest.
 */
using System.Collections.Generic;

namespace Assets.game.bundles
{
    public class ProgressChecker :IProgress
    {
        /// <summary>
        /// Registry walked by Process; a checker joins on its first Add and leaves on Drop.
        /// </summary>
        private static readonly HashSet<ProgressChecker> _progressCheckers = new HashSet<ProgressChecker>();
        private static readonly List<ProgressChecker> _toRemove = new List<ProgressChecker>();

        private readonly List<IProgress> _items = new List<IProgress>();

        public delegate void OnCompleteDelegate();

        public OnCompleteDelegate OnCompleteEvent { get; set; }

        public delegate void OnProcessDelegate(ProgressChecker progressChecker);

        public OnProcessDelegate OnProcessEvent { get; set; }

        public ProgressChecker(object id)
        {
            Id = id;
        }

        public ProgressChecker()
        {
        }

        public ProgressChecker(IProgress resource)
        {
            Add(resource);
        }

        public static ProgressChecker Create(OnCompleteDelegate func, IProgress resource = null, string id = null)
        {
            var progressChecker = new ProgressChecker { Id = id, OnCompleteEvent = func };

            if (resource != null)
            {
                progressChecker.Add(resource);
            }
            return progressChecker;
        }

        /// <summary>
        /// Null and duplicates are ignored; any new item resets IsComplete, so a finished checker
        /// can be reused by adding more work.
        /// </summary>
        public void Add(IProgress resource)
        {
            if ((resource == null) || _items.Contains(resource))
            {
                return;
            }
            IsComplete = false;
            _items.Add(resource);

            if (resource is GameResource)
            {
                ((GameResource) resource).TryUnloadEvent += GameResourceOnTryUnloadEvent;
            }

            if (!_progressCheckers.Contains(this))
            {
                _progressCheckers.Add(this);
            }
        }

        /// <summary>
        /// Fires on any TryUnload, so the resource leaves the group even if other holders keep it
        /// loaded; if it was the last item, the next Process completes the checker.
        /// </summary>
        private void GameResourceOnTryUnloadEvent(GameResource resource)
        {
            resource.TryUnloadEvent -= GameResourceOnTryUnloadEvent;
            if (_items.Contains(resource))
            {
                _items.Remove(resource);
            }
        }

        /// <summary>
        /// Completes at once when there is nothing to wait for, since Process only sees checkers
        /// that Add has registered.
        /// </summary>
        public void CheckEmptyWithCallComplete()
        {
            if (_items.Count == 0)
            {
                IsComplete = true;
                CompleteAction();
            }
        }

        /// <summary>
        /// OnProcessEvent fires once per Process pass while the checker still has unfinished items,
        /// before they are tested.
        /// </summary>
        private bool CheckIsComplete()
        {
            if (IsComplete || _items.Count == 0)
            {
                return true;
            }

            if (OnProcessEvent != null)
            {
                OnProcessEvent(this);
            }

            foreach (var item in _items)
            {
                if (!item.IsComplete)
                {
                    return false;
                }
            }

            IsComplete = true;
            return true;
        }

        void CompleteAction()
        {
            if (OnCompleteEvent != null)
            {
                OnCompleteEvent();
            }
        }

        private void Clear()
        {
            foreach (var item in _items)
            {
                var rec = item as GameResource;
                if (rec != null)
                {
                    rec.TryUnloadEvent -= GameResourceOnTryUnloadEvent;
                }
            }
            _items.Clear();
        }

        public void Drop()
        {
            Clear();
            _progressCheckers.Remove(this);
        }

        /// <summary>
        /// Example: two items at 0.5 and 1.0 give (0.5 + 1.0) / 2 = 0.75; an empty list gives 0
        /// unless the checker is already complete.
        /// </summary>
        private float InnerLoadingProgress()
        {
            if (IsComplete)
            {
                return 1f;
            }
            var progress = 0f;
            foreach (var item in _items)
            {
                progress += item.LoadingProgress;
            }
            if (_items.Count == 0)
            {
                return 0f;
            }
            return progress/_items.Count;
        }

        private float InnerUnpackProgress()
        {
            if (IsComplete)
            {
                return 1f;
            }
            var progress = 0f;
            foreach (var item in _items)
            {
                progress += item.UnpackProgress;
            }
            if (_items.Count == 0)
            {
                return 0f;
            }
            return progress/_items.Count;
        }

        public bool IsComplete { get; private set; }

        public float LoadingProgress
        {
            get { return InnerLoadingProgress(); }
        }

        public float UnpackProgress
        {
            get { return InnerUnpackProgress(); }
        }

        public object Id { get; private set; }

        public static void Process()
        {
            // Finished checkers are collected first and dropped after the loop, because Drop
            // removes entries from the set being enumerated.
            foreach (var pc in _progressCheckers)
            {
                if (pc.CheckIsComplete())
                {
                    _toRemove.Add(pc);
                }
            }

            if (_toRemove.Count > 0)
            {
                foreach (var pc in _toRemove)
                {
                    // Drop runs before the callback, so the callback sees an empty, unregistered
                    // checker and may add items to start it again.
                    pc.Drop();
                    pc.CompleteAction();
                }
                _toRemove.Clear();
            }
        }
    }
}
