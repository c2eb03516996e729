/*
 * Handles swapping two bombs. It passes only if the base checks hold and both cells hold a "bomb"
 * element. Processing swaps the two elements and replaces each bomb's effect with
 * "bomb_bomb_activate". The effect on the bomb left in cell is then marked as not the first blast.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.effects;

namespace Assets.game.match3.model.elements.InteractionVariants {
    public class BombBombInteraction : InteractionBase {
        public BombBombInteraction(string id, RawNode rawNode, Match3Map map)
            : base(id, rawNode, map) {
        }

        public override bool Check(Match3Cell cell, Match3Cell cellActivator) {
            return base.Check(cell, cellActivator) &&
                   ((Map.IsTypeOf(cell, "bomb") && Map.IsTypeOf(cellActivator, "bomb")));
        }

        public override void Process(Match3Cell cell, Match3Cell cellActivator) {
            base.Process(cell, cellActivator);
            var tempElement = cell.Element;
            // The swap goes through a temporary reference; the flag arguments are passed to the
            // cell as shown.
            cell.SetElement(cellActivator.Element, true, false);
            cellActivator.SetElement(tempElement, true, false);

            cellActivator.Element.ClearEffect();
            cellActivator.Element.SetEffect("bomb_bomb_activate",
                Map.Match3Repository.GetNode("effects/bomb_bomb_activate", '/'), null);
            cell.Element.ClearEffect();
            cell.Element.SetEffect("bomb_bomb_activate",
                Map.Match3Repository.GetNode("effects/bomb_bomb_activate", '/'), null);
            var bombBombActivateEffect = cell.Element.CurrentEffect as BombBombActivateEffect;
            // Only the effect in cell gets FirstBlast = false, while the one in cellActivator
            // keeps its default. This separates the two blasts.
            bombBombActivateEffect.FirstBlast = false;
        }
    }
}
