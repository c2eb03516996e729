/*
 * Picks one target cell for a watch tower each time its cooldown fires, marks it for a
 * move-then-destroy attack and clears it from the board. GetTarget first gathers the current
 * TargetCell of every other watch_tower cell into an ignore list, so two towers do not aim at the
 * same cell. It then tries a bonus target, then a target next to a building, then a random target,
 * stopping at the first non-null result. OnCooldown publishes the chosen cell through TargetCells,
 * the event call and AttackTarget, and sets its start time before the element is cleared.
 */
using System.Linq;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.events;
using UnityEngine;
using Assets.game.match3.model.elements.behaviours;
using Assets.game.match3.model.elements.behaviours.simple;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using System.Collections.Generic;
using System;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class WatchTower : CooldownBuildingBase
    {
        public WatchTower(string id,
                          RawNode rawNode,
                          ElementEvent elementEvent,
                          RawNode param,
                          Match3Map map,
                          Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            ActivateDuration = 0.3f;
        }

        /// <summary>
        /// Stays set after the attack, so other towers keep skipping this tower's last target until
        /// it picks again; a failed pick sets it to null.
        /// </summary>
        public Match3Cell TargetCell { get; protected set; }

        protected virtual Match3Cell GetTarget()
        {
            // Every other cell of type watch_tower; the Id check leaves out this tower's own cell.
            var threeTowers = Map.GetAllCells(obj => Map.IsTypeOf(obj,"watch_tower") && obj.Id != Cell.Id).ToList();

            var ignorList = new List<Match3Cell>();

            foreach (var cell in threeTowers)
            {
                // A tower cell whose element was already removed cannot hold a target, so it is
                // skipped.
                if (cell.Element == null) continue;
                var threeTower = cell.Element as WatchTower;
                if (threeTower != null && threeTower.TargetCell != null)
                    ignorList.Add(threeTower.TargetCell);
            }

            Match3Cell target;
            // When the roll from FromRange(100, 0) is below 30, bonus cells are tried first;
            // otherwise bonuses are only reached through the later fallbacks.
            if (Map.FrameworkRandom.FromRange(100, 0) < 30)
                target = GetTargetFromBonus(ignorList) ?? GetTargetFromBuildings(ignorList) ?? GetRandomTarget(ignorList);
            else
                target = GetTargetFromBuildings(ignorList) ?? GetRandomTarget(ignorList);

            return target;
        }

        private Match3Cell GetRandomTarget(List<Match3Cell> ignorList)
        {
            var cells = Map.GetAllCells(cell => Map.CanBeATarget(cell) &&
                                                !ignorList.Contains(cell)).ToList();
            // Returns null when no targetable, non-ignored cell is left, which makes OnCooldown
            // skip the attack.
            return cells.Count != 0 ? cells[Map.FrameworkRandom.FromRange(cells.Count)] : null;
        }

        private Match3Cell GetTargetFromBonus(List<Match3Cell> ignorList)
        {
            var cells = Map.GetAllCells(cell => Map.IsBonus(cell) &&
                                                Map.CanBeATarget(cell) &&
                                                !ignorList.Contains(cell)).ToList();
            return cells.Count != 0 ? cells[Map.FrameworkRandom.FromRange(cells.Count)] : null;
        }

        private Match3Cell GetTargetFromBuildings(List<Match3Cell> ignorList)
        {
            var targetList = new List<Match3Cell>();
            // Candidates come from the ElementsLinks of building cells and of cells in the fence
            // category.
            var buildings = Map.GetAllCells(cell => Map.IsBuilding(cell) || Map.IsCategoryOf(cell, "fence")).ToList();

            foreach (var building in buildings)
                foreach (var link in building.ElementsLinks)
                {
                    // A link of -1 means no linked cell; the targetList check keeps a cell shared
                    // by several buildings from being added twice.
                    if (link != -1 && Map.CanBeATarget(Map[link]) && !targetList.Contains(Map[link]) && !ignorList.Contains(Map[link]))
                        targetList.Add(Map[link]);
                }

            // With no cell next to a building, any targetable, non-ignored cell becomes a
            // candidate for the friend check below.
            if (targetList.Count == 0)
                targetList = Map.GetAllCells(cell => Map.CanBeATarget(cell) && !ignorList.Contains(cell)).ToList();

            // Returns the first candidate with a non-empty cross neighbour that is a friend of the
            // candidate's FriendId, so list order decides ties; with no such candidate the result
            // is null.
            foreach (var needTarget in targetList)
                foreach (var link in needTarget.GetCrossLinks())
                {
                    if (link == -1 || Map[link].IsEmpty) continue;
                    if (Map.IsFriendOf(Map[link], needTarget.Element.FriendId)) return needTarget;
                }

            return null;
        }

        protected override void OnCooldown()
        {
            TargetCell = GetTarget();
            // With no target the method returns before base.OnCooldown, so the base cooldown
            // handling does not run on this call.
            if (TargetCell == null) return;

            TargetCells.Clear();
            TargetCells.Add(TargetCell.Id);

            Event.Call(CurrentCategory,
                       this,
                       new ElementTargetParams(this, ActionType.Move, ActionType.Destroy, new List<int> {TargetCell.Id}),
                       null);

            // The target element is stored here before ClearElement, so the attack animation still
            // has the element after the cell is emptied.
            AttackTarget = new AnimateTarget
                               {
                                   TargetCell = TargetCell,
                                   TargetElement = TargetCell.Element,
                               };

            // The target starts after the tower's activation and the element's destroy animation;
            // for example StartTime 1.0, ActivateDuration 0.3 and DestroyDuration 0.5 give 1.8.
            TargetCell.StartTime = StartTime + ActivateDuration + TargetCell.Element.DestroyDuration;
            // Copied to the element before ClearElement detaches it from the cell.
            TargetCell.Element.StartTime = TargetCell.StartTime;
            TargetCell.ClearElement();
            base.OnCooldown();
        }

        public override List<int> GetTargetsForView()
        {
            // Every simple or bonus cell on the map, as ids, and not just the cell that will be
            // chosen.
            return Map.GetAllCells(cell => Map.IsSimple(cell) ||
                                           Map.IsBonus(cell)).Select(cell => cell.Id).ToList();
        }
    }
}
