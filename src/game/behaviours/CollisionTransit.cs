/*
 * Buffers Unity's physics enter callbacks on this GameObject so other code can handle them when it
 * chooses. Each of the four enter messages appends its argument to its own list. The matching
 * ...Call method replays the buffered items in arrival order to a callback and, by default,
 * empties that list. Only enter events are kept, and nothing is removed until a Call method with
 * clear set, or Clear, runs, so the lists grow across frames if nobody drains them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.behaviours
{
    public class CollisionTransit: MonoBehaviour
    {
        private readonly List<Collision2D> _collisions2D = new List<Collision2D>();
        private readonly List<Collision> _collisions = new List<Collision>();
        private readonly List<Collider2D> _triggers2D = new List<Collider2D>();
        private readonly List<Collider> _triggers = new List<Collider>();
        private void OnTriggerEnter(Collider c)
        {
            _triggers.Add(c);
        }

        private void OnTriggerEnter2D(Collider2D c)
        {
            _triggers2D.Add(c);
        }

        private void OnCollisionEnter2D(Collision2D c)
        {
            _collisions2D.Add(c);
        }

        private void OnCollisionEnter(Collision c)
        {
            _collisions.Add(c);
        }

        /// <summary>
        /// Passing clear as false lets several consumers read the same buffered collisions; only
        /// the last reader then empties the list.
        /// </summary>
        public void OnCollisionEnterCall(Action<Collision> onCollision, bool clear = true)
        {
            foreach (var collision in _collisions)
            {
                onCollision(collision);
            }

            if (clear)
            {
                _collisions.Clear();
            }
        }
        
        
        public void OnCollisionEnter2DCall(Action<Collision2D> onCollision, bool clear = true)
        {
            foreach (var collision in _collisions2D)
            {
                onCollision(collision);
            }

            if (clear)
            {
                _collisions2D.Clear();
            }
        }
        
        public void OnTriggerEnterCall(Action<Collider> onCollision, bool clear = true)
        {
            foreach (var collision in _triggers)
            {
                onCollision(collision);
            }

            if (clear)
            {
                _triggers.Clear();
            }
        }
        
        
        public void OnTriggerEnter2DCall(Action<Collider2D> onCollision, bool clear = true)
        {
            foreach (var collision in _triggers2D)
            {
                onCollision(collision);
            }

            if (clear)
            {
                _triggers2D.Clear();
            }
        }

        /// <summary>
        /// Empties all four buffers at once, discarding any events no consumer has read yet.
        /// </summary>
        public void Clear()
        {
            _collisions.Clear();
            _collisions2D.Clear();
            _triggers2D.Clear();
            _triggers.Clear();
        }
    }
}
