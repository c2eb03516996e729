/*
 * Spawns one pooled "fx_fireball" child for each damage element in the model's animation target
 * and gives each one its sequence index and target element. The children are parented to the
 * element view's parent, not to this view, and each goes back to the field pool when it raises
 * OnCallDestroy. After spawning, the spawner clears the animation target and stops itself.
 * OnStopped then destroys it.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.match3.model.elements;
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class FireballsAnimationView : ElementAnimationView
    {
        private GameObject _targetGo;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = Vector3.zero;
            // The children share the element's parent, so they keep running after this spawner
            // destroys itself.
            _targetGo = _elementView.transform.parent.gameObject;
        }

        void DamageOnFinished(AnimationView sender)
        {
            // Unsubscribes before pooling, so a reused object does not call this handler again.
            sender.OnCallDestroy -= DamageOnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject);
        }

        protected override IEnumerator Animate()
        {
            var index = 0;
            foreach (ElementBase element in _elementView.Model.AnimationTarget.DamageElements)
            {
                var fx = _fieldView.Pool.AddChild(_targetGo, "fx_fireball").GetComponent<FireballAnimationView>();
                // The index tells each fireball its place in the sequence.
                fx.Init(_stateManager, _fieldView, _elementView, index, element);
                fx.OnCallDestroy += DamageOnFinished;
                fx.Play();
                index++;
            }
            // Cleared only after the loop finishes, because the loop enumerates this target.
            _elementView.Model.AnimationTarget = null;
            Stop();
            yield break;
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            DoDestroy();
        }
    }
}
