/*
 * Keeps a static registry of plain objects that get Unity-style Update, FixedUpdate, LateUpdate
 * and OnGUI calls without being MonoBehaviours. Constructing an instance queues it for adding, and
 * disposing it queues it for removal. The queues are applied to the live list only at the start of
 * CallUpdate or CallFixedUpdate, so the list never changes while a Call loop iterates it. The four
 * static Call methods must be invoked every frame for any subclass to run.
 */
using System;
using System.Collections.Generic;

namespace Assets.game.behaviours
{
    public abstract class LoopBehaviour: IDisposable
    {
        protected bool _disposed;
        /// <summary>
        /// Lets a live instance be paused: while this is false, every Call method skips it without
        /// removing it from the list.
        /// </summary>
        protected bool _callMethods;

        protected LoopBehaviour()
        {
            _add.Add(this);
            _actionUpdateOrFixedUpdate = true;
            _callMethods = true;
        }
        
        private static readonly List<LoopBehaviour> _behaviours = new List<LoopBehaviour>();
        private static readonly List<LoopBehaviour> _add = new List<LoopBehaviour>();
        private static readonly List<LoopBehaviour> _remove = new List<LoopBehaviour>();
        private static bool _actionUpdateOrFixedUpdate;
        

        public bool InTheLoop { get { return !_disposed; } }

        protected virtual void Update()
        {

        }

        protected virtual void LateUpdate()
        {

        }

        protected virtual void FixedUpdate()
        {

        }

        protected virtual void OnGUI()
        {

        }

        /// <summary>
        /// Adds run before removals, so an instance created and disposed between two flushes is
        /// added and removed in the same pass and never called.
        /// </summary>
        private static void TryAddOrRemoveAction()
        {
            if(_add.Count > 0)
            {
                foreach (var a in _add)
                {
                    _behaviours.Add(a);
                }
                _add.Clear();
            }

            if(_remove.Count > 0)
            {
                foreach (var r in _remove)
                {
                    _behaviours.Remove(r);
                }
                _remove.Clear();
            }

            _actionUpdateOrFixedUpdate = false;
        }

        /// <summary>
        /// Does not flush pending changes, so a new instance gets its first OnGUI or LateUpdate
        /// only after a later Update or FixedUpdate flush.
        /// </summary>
        public static void CallGUI()
        {
            foreach (var b in _behaviours)
            {
                if(b._disposed || !b._callMethods)
                {
                    continue;
                }
                b.OnGUI();
            }
        }

        public static void CallUpdate()
        {
            if (_actionUpdateOrFixedUpdate) { TryAddOrRemoveAction();}
            foreach (var b in _behaviours)
            {
                if (b._disposed || !b._callMethods)
                {
                    continue;
                }
                
                b.Update();
            }
        }

        public static void CallFixedUpdate()
        {
            if (_actionUpdateOrFixedUpdate) { TryAddOrRemoveAction();}
            foreach (var b in _behaviours)
            {
                if (b._disposed || !b._callMethods)
                {
                    continue;
                }
                b.FixedUpdate();
            }
        }

        public static void CallLateUpdate()
        {
            foreach (var b in _behaviours)
            {
                if (b._disposed || !b._callMethods)
                {
                    continue;
                }
                b.LateUpdate();
            }
        }

        /// <summary>
        /// Removal is deferred until the next flush, but the _disposed check in every Call loop
        /// skips the instance at once.
        /// </summary>
        public virtual void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _callMethods = false;
            _remove.Add(this);
            _actionUpdateOrFixedUpdate = true;
        }
    }
}
