/*
 * Waits for the delay given in the "delay" parameter, plays the lightning-node animator state if
 * there is an animator, holds for 0.4 s, then stops and destroys itself.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ThunderboltNodeAnimationView : AnimationView
    {
        private float _delay;

        public GameObject LightningNode;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // The delay must be passed as a float.
            _delay = GetParam<float>("delay");
        }

        protected override IEnumerator Animate()
        {
            yield return new WaitForSeconds(_delay);
            if (_animator != null)
            {
                _animator.Play("FX_Shifting_Lightning_Node");
            }
            // This fixed hold sets how long the node stays after its state starts.
            yield return new WaitForSeconds(0.4f);
            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
