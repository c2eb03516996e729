/*
 * Base class for field animations: Init caches the Animator, the Animation and the parameter map,
 * Play starts the virtual Animate coroutine, and Stop or DoDestroy end it. OnFinished fires at
 * most once per Play, and DoDestroy destroys the object itself unless OnCallDestroy has a
 * subscriber, which then handles disposal.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews
{
    public class AnimationView : MonoBehaviour
    {
        public bool IsPlaySound = true;
        protected Dictionary<string, object> Parameters = new Dictionary<string, object>();
        public bool IsPlaying { get; protected set; }
        protected Animator _animator;
        protected Animation _animation;

        private bool _destroyed;
        /// <summary>
        /// Latch that stops OnFinishing from raising OnFinished twice; Play resets it.
        /// </summary>
        private bool _OnFinishSented;

        public event AnimationEnd OnFinished;
        public event AnimationEnd OnCallDestroy;

        protected StateManager _stateManager { get; private set; }

        public delegate void AnimationEnd(AnimationView sender);



        public virtual void Init(StateManager stateManager, Dictionary<string, object> parameters = null)
        {
            _destroyed = false;
            _stateManager = stateManager;
            // Without new parameters the previous map is kept, so a reused instance keeps its old
            // values.
            if (parameters != null)
            {
                Parameters = parameters;
            }
            _animator = GetComponent<Animator>();
            _animation = GetComponent<Animation>();
            IsPlaying = false;
        }

        /// <summary>
        /// Missing keys give default(T); a stored value of another type throws
        /// InvalidCastException.
        /// </summary>
        protected T GetParam<T>(string key)
        {
            return Parameters.ContainsKey(key) ? (T) Parameters[key] : default(T);
        }

        public void PlayAnyState(string effectActivate)
        {
            if (_animator != null)
            {
                _animator.Play(effectActivate);
            }
        }

        public void Play()
        {
            // Unity cannot start coroutines on an inactive object, so Play does nothing then.
            if (_destroyed || !gameObject.activeInHierarchy) return;
            IsPlaying = true;
            _OnFinishSented = false;
            StartCoroutine(Animate());
        }

        /// <summary>
        /// Also raises OnFinished unless it already fired, then calls OnStopped.
        /// </summary>
        public void Stop()
        {
            IsPlaying = false;
            StopAllCoroutines();
            OnFinishing();
            OnStopped();
        }

        // ReSharper disable once VirtualMemberNeverOverriden.Global
        protected virtual void OnStopped()
        { }

        /// <summary>
        /// Subclasses override this; the base ends at once without raising OnFinished or clearing
        /// IsPlaying.
        /// </summary>
        protected virtual IEnumerator Animate()
        {
            yield break;
        }

        public virtual void Active()
        { }

        /// <summary>
        /// Runs once; a playing animation is stopped first, so OnFinished fires before disposal.
        /// </summary>
        public void DoDestroy()
        {
            if (_destroyed) return;
            _destroyed = true;
            if (IsPlaying) Stop();
            StopAllCoroutines();
            if (OnCallDestroy == null)
            {
                Destroy(gameObject);
                return;
            }
            OnCallDestroy(this);
        }

        public virtual void OnDestroyed()
        { }

        public void OnFinishing()
        {
            if (_OnFinishSented) return;
            _OnFinishSented = true;
            if (OnFinished != null)
                OnFinished(this);
        }

        private void OnDestroy()
        {
            OnDestroyed();
        }
    }
}
