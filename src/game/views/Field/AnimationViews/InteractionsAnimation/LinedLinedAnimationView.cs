/*
 * Plays the effect for an interaction of two lined elements. It takes two "fx_lined" effects from
 * the field pool, both centred on the activator cell, one vertical ("v") and one horizontal ("h").
 * Both effects are started before this view calls DoDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model.elements.InteractionVariants;
using Assets.game.stateManager;

namespace Assets.game.views.Field.AnimationViews.InteractionsAnimation
{
    class LinedLinedAnimationView : InteractionAnimationView
    {
        protected override IEnumerator Animate()
        {
            // The effect is added under this view's parent rather than under this view, so it is a
            // sibling and is not a child of the object that DoDestroy acts on.
            AnimationView fx = FieldView.Pool.AddChild(transform.parent.gameObject, "fx_lined").GetComponent<AnimationView>();
            fx.Init(_stateManager, new Dictionary<string, object>
            {
                {"field_view", FieldView},
                {"cell_id", Interaction.CellActivator.Id},
                {"direction", "v"}
            });
            fx.Play();

            fx = FieldView.Pool.AddChild(transform.parent.gameObject, "fx_lined").GetComponent<AnimationView>();
            fx.Init(_stateManager, new Dictionary<string, object>
            {
                {"field_view", FieldView},
                {"cell_id", Interaction.CellActivator.Id},
                {"direction", "h"}
            });
            fx.Play();
            
            // The coroutine ends here without waiting; the two effects play on by themselves.
            DoDestroy();
            yield break;
        }
    }
}
