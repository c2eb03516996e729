/*
 * Line-clear effect placed on an element, or on a cell when no element view is given. It plays a
 * vertical or horizontal animator state depending on the direction, plays the "lined_activate"
 * sound, and returns to the field pool when stopped instead of being destroyed.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.match3.model.elements.behaviours.bonus;
    using Assets.game.Components;
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class LinedAnimationView : ElementAnimationView
    {
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // Without an element view, the position comes from the cell_id parameter.
            transform.localPosition = _elementView != null ? _elementView.transform.localPosition : ElementView.TransformIndexToPosition(GetParam<int>("cell_id"));
        }

        protected override IEnumerator Animate()
        {
            // Without a model the direction comes from the parameter; otherwise the model must be
            // a BonusElementBase. Only "v" picks the vertical state, and any other value plays
            // horizontal.
            var state = _model == null ? GetParam<string>("direction") : (_model as BonusElementBase).Direction;
            PlayAnyState(state == "v" ? "Vertikal" : "Horizontal");
            _stateManager.SoundManager.PlayFxSound("lined_activate", ChannelType.Center);
            yield break;
        }

        protected override void OnStopped()
        {
            // The object is pooled for reuse, not destroyed, and base.OnStopped is not called.
            _fieldView.Pool.MoveToPool(gameObject);
        }
    }
}
