/*
 * Turns the LoopBehaviour callbacks into four C# events so code can subscribe to per-frame Update,
 * FixedUpdate, LateUpdate and OnGUI ticks without subclassing. Each event has its own delegate
 * field, changed under a lock on this instance in the accessors. Each overridden callback invokes
 * its field when it has subscribers. Because it derives from LoopBehaviour, creating an instance
 * registers it and Dispose unregisters it.
 */
using System;

namespace Assets.game.behaviours
{
    public class LoopTransit:LoopBehaviour
    {
        private Action _fixedUpdateHandlers;
        private Action _lateUpdateHandlers;
        private Action _guiHandlers;
        private Action _updateHandlers;
        /// <summary>
        /// Explicit accessors route add and remove through the lock; the multicast delegate calls
        /// handlers in subscription order.
        /// </summary>
        public event Action FixedUpdateEvent
        {
            add
            {
                lock (this)
                {
                    _fixedUpdateHandlers += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _fixedUpdateHandlers -= value;
                }
            }
        }

        public event Action LateUpdateEvent
        {
            add
            {
                lock (this)
                {
                    _lateUpdateHandlers += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _lateUpdateHandlers -= value;
                }
            }
        }

        public event Action OnGUIEvent
        {
            add
            {
                lock (this)
                {
                    _guiHandlers += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _guiHandlers -= value;
                }
            }
        }

        public event Action UpdateEvent
        {
            add
            {
                lock (this)
                {
                    _updateHandlers += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _updateHandlers -= value;
                }
            }
        }

        

        /// <summary>
        /// The null check skips the call once every subscriber is gone, since removing the last
        /// handler leaves the field null.
        /// </summary>
        protected override void FixedUpdate()
        {
            if(_fixedUpdateHandlers != null)
                _fixedUpdateHandlers();
        }

        protected override void LateUpdate()
        {
            if(_lateUpdateHandlers != null)
                _lateUpdateHandlers();
        }

        protected override void OnGUI()
        {
            if(_guiHandlers != null)
                _guiHandlers();
        }

        protected override void Update()
        {
            if(_updateHandlers != null)
                _updateHandlers();
        }

        /// <summary>
        /// Dropping all handlers releases references to subscribers at disposal; the _disposed
        /// guard keeps a second Dispose from reaching base.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed)
            {
                return;   
            }
            _fixedUpdateHandlers = null;
            _lateUpdateHandlers = null;
            _guiHandlers = null;
            _updateHandlers = null;
            base.Dispose();
        }
    }
}
