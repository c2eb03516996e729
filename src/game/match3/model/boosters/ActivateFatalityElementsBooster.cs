/*
 * A cooldown booster that sets off bonus elements. On activation, and then on each cascade
 * iteration, it activates the first bonus cell found. Its step and state hooks are overridden to
 * do nothing, and it is marked to ignore the special cycle.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using assets.framework.core.models;

namespace Assets.game.match3.model.boosters
{
    using System.Linq;

    internal class ActivateFatalityElementsBooster : StateOnCooldownBooster
    {
        public ActivateFatalityElementsBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
            IgnoreSpecialCycle = true;
        }

        /// <summary>
        /// Activates a bonus cell before the base activation runs.
        /// </summary>
        protected override void ActivateBooster(List<int> cells)
        {
            var el = Map.GetAllCells(Map.IsBonus).ToList();
            if (el.Count > 0)
            {
                el[0].ActivateElement(null);
            }

            base.ActivateBooster(cells);
        }

        /// <summary>
        /// Each call activates at most one bonus cell.
        /// </summary>
        public override void ProcessIteration()
        {
            var el = Map.GetAllCells(Map.IsBonus).ToList();
            if (el.Count > 0)
            {
                el[0].ActivateElement(null);
            }
        }
        
        public override void ProcessStep()
        {
        }
        
        protected override void SetState(bool state)
        {
        }
    }
}
