/*
 * Shows a shield effect's remaining life as text. It starts at StartLife and is refreshed from
 * Life each time the field raises OnFinishAnimation. The subscription is removed when the view is
 * destroyed.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.match3.model.elements;
    using Assets.game.stateManager;
    using System.Collections.Generic;
    using UnityEngine;

    public class ShieldEffectAnimationView : EffectAnimationView
    {
        public TextMesh Text;

        private EffectBase _effect;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _effect = GetParam<EffectBase>("effect");
            Text.text = _effect.StartLife.ToString();
            // Must be undone in OnDestroyed, or the field would keep calling into a destroyed
            // view.
            _fieldView.OnFinishAnimation += OnFinishAnimation;
        }

        public override void OnDestroyed()
        {
            if (_fieldView != null && _fieldView.OnFinishAnimation != null)
            {
                _fieldView.OnFinishAnimation -= OnFinishAnimation;
            }

            // Releases the effect reference before the base teardown.
            _effect = null;
            base.OnDestroyed();
        }

        private void OnFinishAnimation()
        {
            // Non-positive life shows as "0"; for example, Life -3 shows "0".
            Text.text = _effect.Life <= 0 ? "0" : _effect.Life.ToString();
        }
    }
}
