/*
 * Applies the configured effect up the building's own column on each cooldown. GetTargetCells
 * picks targetable cells with a lower row than the building, dropping any gathered before a
 * building or fence. OnCooldown delays each effect by its distance from the building, then records
 * the targets and resets the counter.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class FireMage : CooldownBuildingBase
    {
        protected float EffectDelay = 0.025f;

        public FireMage(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void OnCooldown()
        {
            TargetCells.Clear();
            var targets = GetTargetCells();
            // Returning before base.OnCooldown leaves CooldownCounter unreset, so the next
            // ProcessCooldown call tries again.
            if (targets.Count == 0)
            {
                return;
            }
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Activate));
            foreach (var cellId in targets)
            {
                // Example: a cell three rows away in the same column has distance 3, so 3 * 0.025
                // = 0.075 seconds are added to that cell's start time.
                var distance = new Vector2(Map[cellId].Col, Map[cellId].Row) - new Vector2(Cell.Col, Cell.Row);
                var shift = distance.magnitude;
                Map[cellId].StartTime += shift * EffectDelay;
                Map[cellId].Element.SetEffect(SettedEffectId,
                    Map.Match3Repository.GetNode("effects/" + SettedEffectId, '/'), this);
            }
            TargetCells.AddRange(targets);
            base.OnCooldown();
        }

        protected override List<int> GetTargetCells()
        {
            var data = new List<int>();
            foreach (var cellId in Map.Cols[Cell.Col])
            {
                if (Map[cellId].Row >= Cell.Row)
                {
                    continue;
                }
                if (Map.IsBuilding(Map[cellId]) || Map.IsCategoryOf(Map[cellId], "fence"))
                {
                    // A building or fence discards every cell gathered so far, so only cells
                    // listed after the last blocker in the column order remain.
                    data.Clear();
                }
                if (Map.CanBeATarget(Map[cellId]))
                {
                    data.Add(cellId);
                }
            }
            return data;
        }

        public override List<int> GetTargetsForView()
        {
            // The view lists the whole column segment above the building and ignores blockers.
            return Map.GetAllCells(cell => cell.Col == Cell.Col && cell.Row < Cell.Row).Select(cell => cell.Id).ToList();
        }
    }
}
