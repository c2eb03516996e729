/*
 * Delayed rectangle strike restricted to defence buildings. The tapped cell must hold one, and the
 * booster is offered only while one exists on the field. Reservation and the rectangle shape come
 * from the parent. SetState(false) here damages every non-empty reserved cell at the cell's own
 * StartTime, without the extra 0.5 delay the parent gives to non-building elements.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    class DelayedDamageDefenceBuildingBooster : DelayedDamageBooster
    {
        public DelayedDamageDefenceBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
        }

        protected override void SetState(bool state)
        {
            if (state)
            {
                return;
            }

            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map,
                new BoosterParams(this, ActionType.BoosterActivate, true));

            foreach (var cell in TargetCells)
            {
                if (Map.NotEmpty(cell))
                {
                    BuildingElementBase.DamageBuilding(Map, cell.Id, Damage, cell.StartTime);
                    cell.ActivateElement();
                    cell.StartTime += 1;
                }
            }

            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map,
                new BoosterParams(this, ActionType.BoosterDestroy, true));
            TargetCells = new List<Match3Cell>();
        }

        public override bool CheckAvailable()
        {
            var availableBuildings = Map.GetAllCells(Map.IsDefenceBuilding);
            return availableBuildings.Any();
        }

        public override bool CheckActivate(List<int> cells)
        {
            // Reads cells[0] directly, so callers must pass a non-empty list. Only the tapped cell
            // is tested, not the rest of the rectangle.
            return Map.IsDefenceBuilding(Map[cells[0]]);
        }
    }
}
