/*
 * Base view for interaction effects: Init reads field_view and interaction from the parameters so
 * that subclasses can use FieldView and Interaction.
 */
namespace Assets.game.views.Field.AnimationViews.InteractionsAnimation
{
    using Assets.game.match3.model.elements.InteractionVariants;
    using Assets.game.stateManager;
    using System.Collections.Generic;

    internal class InteractionAnimationView : AnimationView
    {
        protected InteractionBase Interaction;

        public FieldView FieldView { get; set; }

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            FieldView = GetParam<FieldView>("field_view");
            Interaction = GetParam<InteractionBase>("interaction");
        }
    }
}
