/*
 * Acts when the sanctuary's hit points reach zero. It puts the configured effect on every other
 * live building and fence that has no effect yet. A target that already has this effect gets its
 * remaining life extended instead. Then the sanctuary removes itself, whether or not activation
 * was allowed.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using UniLinq;
using modelParams = Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Sanctuary : BuildingElementBase
    {
        public Sanctuary(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void Process()
        {
            if (Hp > 0) return;
            if (CanAction(ActionType.Activate)) {
                TargetCells.Clear();
                var targets = GetTargetCells();
                TargetCells.AddRange(targets);

                foreach (var id in targets)
                {
                    // Each target's start time is set after this activation ends, so its effect
                    // begins once the sanctuary's animation is over.
                    Map[id].Element.StartTime = StartTime + ActivateDuration;
                    Map[id].Element.SetEffect(SettedEffectId, Map.Match3Repository.GetNode("effects/" + SettedEffectId), this);
                }

                Event.Call(CurrentCategory, this, new modelParams.ElementTargetParams(this, ActionType.Activate,
                    ActionType.None));
            }

            Cell.ClearElement(null, true, string.Empty, true);
        }

        /// <summary>
        /// Calling this has side effects. Every building that already has the sanctuary effect gets
        /// its life extended on each call, so it should run once per activation.
        /// </summary>
        protected override List<int> GetTargetCells()
        {
            var targetCells = new List<int>();
            var buildingCells = Map.GetAllCells(cell => Map.IsBuilding(cell) || Map.IsCategoryOf(cell, "fence"));
            var targetElements = new List<ElementBase>();
            foreach (var cell in buildingCells)
            {
                // Elements covering several cells are visited once. The element is recorded before
                // the self and health checks, so those checks also run only once per element.
                if (targetElements.Contains(cell.Element)) continue;
                targetElements.Add(cell.Element);
                var building = cell.Element as BuildingElementBase;
                if (cell.Element == this || building.Hp <= 0) continue;
                if (Map.IsHasEffect(cell, SettedEffectId))
                {
                    var currentEffect = cell.Element.CurrentEffect;
                    // Extends the life by one full starting life, so an effect with 2 life left
                    // and a start life of 3 goes up to 5.
                    currentEffect.Setlife(currentEffect.Life + currentEffect.StartLife);
                }
                else if (!Map.IsHasEffect(cell))
                    targetCells.Add(cell.Element.Cell.Id);
            }

            return targetCells;
        }

        public override List<int> GetTargetsForView()
        {
            return Map.GetAllCells(cell => Map.IsBuilding(cell) || Map.IsCategoryOf(cell, "fence"))
                .Select(cell => cell.Id).ToList();
        }
    }
}
