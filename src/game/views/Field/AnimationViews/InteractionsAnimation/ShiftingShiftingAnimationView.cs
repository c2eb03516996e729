/*
 * Places a particle effect for an interaction of two shifting elements. After the base setup, it
 * reads the "interaction" parameter and moves itself to the position of that interaction's
 * activator cell.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.InteractionVariants;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;

namespace Assets.game.views.Field.AnimationViews.InteractionsAnimation
{
    class ShiftingShiftingAnimationView : ParticleAnimationView
    {
        /// <summary>
        /// Set in Init from the "interaction" parameter; null until Init runs.
        /// </summary>
        protected InteractionBase Interaction;
        
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            Interaction = GetParam<InteractionBase>("interaction");
            transform.localPosition = ElementView.TransformIndexToPosition(Interaction.CellActivator.Id);
        }
    }
}
