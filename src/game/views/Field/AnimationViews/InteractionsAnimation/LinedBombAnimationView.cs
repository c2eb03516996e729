/*
 * Lined-bomb effect. It reads the bomb's direction and spawns pooled "fx_lined" effects on the
 * activator cell and on two linked cells taken from FieldLinks. Direction "h" uses links 1 and 6,
 * and any other value uses links 3 and 4. A link of -1 means there is no cell, and it is skipped.
 * Each effect gets the field view, its cell id and the direction, and is parented to this view's
 * parent. This view then destroys itself at once.
 */
namespace Assets.game.views.Field.AnimationViews.InteractionsAnimation
{
    using Assets.game.match3.model.elements.InteractionVariants;
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;

    internal class LinedBombAnimationView : InteractionAnimationView
    {
        private string _direction;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // Interaction must be a LinedBombInteraction.
            var linedBomb = Interaction as LinedBombInteraction;
            _direction = linedBomb.Direction;
        }

        protected override IEnumerator Animate()
        {
            CreateFx(Interaction.CellActivator.Id);
            // Only "h" takes this branch; every other direction value uses the other two links.
            if (_direction == "h")
            {
                var cellId = Interaction.CellActivator.FieldLinks[1];
                // -1 marks a missing link, so no effect is created there.
                if (cellId != -1)
                {
                    CreateFx(cellId);
                }
                cellId = Interaction.CellActivator.FieldLinks[6];
                if (cellId != -1)
                {
                    CreateFx(cellId);
                }
            }
            else
            {
                var cellId = Interaction.CellActivator.FieldLinks[3];
                if (cellId != -1)
                {
                    CreateFx(cellId);
                }
                cellId = Interaction.CellActivator.FieldLinks[4];
                if (cellId != -1)
                {
                    CreateFx(cellId);
                }
            }
            // Destroys itself right away; the spawned effects live on under the parent.
            DoDestroy();
            yield break;
        }

        private void CreateFx(int cellId)
        {
            // Parented to this view's parent, not to this view, so the effects survive DoDestroy.
            var view = FieldView.Pool.AddChild(transform.parent.gameObject, "fx_lined").GetComponent<AnimationView>();
            view.Init(_stateManager, new Dictionary<string, object>
            {
                {
                    "field_view", FieldView
                },
                {
                    "cell_id", cellId
                },
                {
                    "direction", _direction
                }
            });
            view.Play();
        }
    }
}
