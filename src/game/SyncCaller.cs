/*
 * Queues callbacks from any thread under a shared lock, grouped by a SyncCallerLoop key, and runs
 * them when Process is called for that key. Process takes the whole list for the key and removes
 * it inside the lock, then runs the callbacks outside the lock. A callback queued during that run
 * goes into a new list and waits for the next Process call. _loopCount tracks how many lists
 * exist, so Process can return early when nothing is queued.
 */
using System.Collections.Generic;

namespace Assets.game
{
    internal class SyncCaller
    {
        public delegate void SyncCallerVoidDelegate();
        public delegate void SyncCallerDelegate(object obj);

        /// <summary>
        /// Wraps either a parameterless callback or a callback with its argument; the Add overloads
        /// fill only one of them.
        /// </summary>
        internal struct Funcs
        {
            private readonly SyncCallerVoidDelegate _voidFunc;
            private readonly SyncCallerDelegate _func;
            private readonly object _callObj ;

            public Funcs(SyncCallerVoidDelegate voidFunc = null, SyncCallerDelegate func = null, object callObj = null)
            {
                _voidFunc = voidFunc;
                _func = func;
                _callObj = callObj;
            }

            public void Call()
            {
                if (_voidFunc != null)
                    _voidFunc();
                if (_func != null)
                    _func(_callObj);
            }
        }

        private static readonly Dictionary<SyncCallerLoop, List<Funcs>> _funcsAdd = new Dictionary<SyncCallerLoop, List<Funcs>>();
        /// <summary>
        /// Counts the lists created by Create and not yet processed; Process reads it without the
        /// lock, only as a quick check for an empty queue.
        /// </summary>
        private static int _loopCount;
        private static readonly object _syncRoot = new object();

        private static void Create(SyncCallerLoop loopType)
        {
            if (!_funcsAdd.ContainsKey(loopType))
            {
                _funcsAdd.Add(loopType, new List<Funcs>());
                // The count rises only when a key gets a new list, so many Add calls for one key
                // still count as one.
                _loopCount++;
            }
        }

        public static void Add(SyncCallerVoidDelegate func, SyncCallerLoop loopType)
        {
            lock (_syncRoot)
            {
                Create(loopType);
                _funcsAdd[loopType].Add(new Funcs(func));
            }
        }

        public static void Add(SyncCallerDelegate func, object obj, SyncCallerLoop loopType)
        {
            lock (_syncRoot)
            {
                Create(loopType);
                _funcsAdd[loopType].Add(new Funcs(null, func, obj));
            }
        }

        public static void Process(SyncCallerLoop loopType)
        {
            if (_loopCount == 0) return;

            List<Funcs> funcs = null;

            lock (_syncRoot)
            {
                if (_funcsAdd.ContainsKey(loopType))
                {
                    // The list is copied and the key removed together inside the lock, so
                    // callbacks run on a private copy.
                    funcs = new List<Funcs>(_funcsAdd[loopType]);
                    _funcsAdd.Remove(loopType);
                }
            }

            if (funcs != null)
            {
                foreach (var func in funcs)
                {
                    func.Call();
                }
                lock (_syncRoot)
                {
                    // The count is decremented only after the callbacks run, and only when a list
                    // was taken.
                    _loopCount--;
                }
            }
        }
    }
}
