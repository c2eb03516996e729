/*
 * Handles swapping a bomb with a "shifting" element, in either order. After the base checks and
 * the type test, the two elements swap cells. The bomb gets the "bomb_bomb_activate" effect and
 * the shifting element gets "bomb_shifting_activate". The shifting effect is then given references
 * to both elements.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.elements.effects;
using UnityEngine;

namespace Assets.game.match3.model.elements.InteractionVariants {
    public class BombShiftingInteraction : InteractionBase {
        public BombShiftingInteraction(string id, RawNode rawNode, Match3Map map)
            : base(id, rawNode, map) {
        }

        public override bool Check(Match3Cell cell, Match3Cell cellActivator) {
            return base.Check(cell, cellActivator) &&
                ((Map.IsTypeOf(cell, "bomb") && Map.IsTypeOf(cellActivator, "shifting")) ||
                 (Map.IsTypeOf(cellActivator, "bomb") && Map.IsTypeOf(cell, "shifting")));
        }

        public override void Process(Match3Cell cell, Match3Cell cellActivator) {
            base.Process(cell, cellActivator);
            var tempElement = cell.Element;
            cell.SetElement(cellActivator.Element, true, false);
            cellActivator.SetElement(tempElement, true, false);
            // Roles are resolved after the swap by checking the type in each cell, so it does not
            // matter which argument first held the bomb.
            var bomb = Map.IsTypeOf(cell, "bomb") ? cell : cellActivator;
            var shifting = Map.IsTypeOf(cell, "shifting") ? cell : cellActivator;

            bomb.Element.ClearEffect();
            bomb.Element.SetEffect("bomb_bomb_activate",
                Map.Match3Repository.GetNode("effects/bomb_bomb_activate",'/'), null);
            // ClearEffect comes before each SetEffect because the string-based SetEffect replaces
            // the reference without destroying the old effect.
            shifting.Element.ClearEffect();
            shifting.Element.SetEffect("bomb_shifting_activate",
                Map.Match3Repository.GetNode("effects/bomb_shifting_activate", '/'), null);
            var bombShiftingActivateEffect = shifting.Element.CurrentEffect as BombShiftingActivateEffect;
            // The effect stores both elements so its later processing can reach the bomb as well
            // as its own element.
            bombShiftingActivateEffect.CellElement = shifting.Element;
            bombShiftingActivateEffect.ActivatorElement = bomb.Element;
        }
    }
}
