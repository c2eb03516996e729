/*
 * Moves the building along one random diagonal on each cooldown. It applies its configured effect
 * to the targetable cells it passes and lands on the last target it reaches. GetBeetlePath chooses
 * the route and the landing cell. OnCooldown applies the effects, removes the element at the
 * landing cell, moves this element there and records origin and destination in UpCellId and
 * DownCellId before raising the activate event. GetTargetsForView lists up to three steps along
 * each diagonal for display.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Beetle : CooldownBuildingBase
    {
        /// <summary>
        /// Minimum walk length: a walk stops only once the path holds more than Power ids (the
        /// origin plus three steps) and a target has been met, or when the board edge is reached.
        /// </summary>
        private const int Power = 3;

        private readonly List<LinkDirection> _directions = new List<LinkDirection>
        {
            LinkDirection.DownLeft,
            LinkDirection.DownRight,
            LinkDirection.UpLeft,
            LinkDirection.UpRight
        };

        public int UpCellId { get; private set; }

        public int DownCellId { get; private set; }

        public Beetle(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            ActivateDuration = 0.7f;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();
            TargetCells.Clear();
            // Both ids stay -1 when no valid path is found, so readers see -1 after a cooldown
            // that moved nothing.
            DownCellId = -1;
            UpCellId = -1;
            Match3Cell lastStunnedCell = null;
            List<int> path = GetBeetlePath(ref lastStunnedCell);
            if (lastStunnedCell == null)
            {
                return;
            }
            // The early return above keeps path.Count above zero here. Example: a path of 4 ids
            // gives a step of 0.7 * 0.2 / 4 = 0.035, so delays of 0.385, 0.42, 0.455 and 0.49
            // seconds are added in turn.
            var effectStep = ActivateDuration * 0.2f / path.Count;
            var startTime = ActivateDuration * 0.5f;
            foreach (var cellId in path)
            {
                startTime += effectStep;
                // The landing cell is skipped because its element is removed below instead of
                // receiving the effect.
                if (cellId == lastStunnedCell.Id || !Map.CanBeATarget(Map[cellId]))
                {
                    continue;
                }
                TargetCells.Add(cellId);
                Map[cellId].Element.StartTime += startTime;
                Map[cellId].Element.SetEffect(SettedEffectId,
                    Map.Match3Repository.GetNode("effects/" + SettedEffectId, '/'), this);
            }
            lastStunnedCell.Element.DestroyDelay = ActivateDuration;
            lastStunnedCell.ClearElement();
            UpCellId = Cell.Id;
            DownCellId = lastStunnedCell.Id;
            // Keep the origin cell before this element is placed on the landing cell, so the
            // origin can still be cleared afterwards.
            var cell = Cell;
            lastStunnedCell.SetElement(this, true, false);
            cell.ClearElement(null, false);
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Activate));
        }

        public List<int> GetBeetlePath(ref Match3Cell lastStunnedCell)
        {
            var path = new List<int>();
            var pathDirections = new List<LinkDirection>(_directions);
            do
            {
                path.Add(Cell.Id);
                // Failed directions are removed from pathDirections, so each outer pass tries an
                // untried diagonal and each of the four is tried at most once.
                var directionIndex = Map.FrameworkRandom.FromRange(pathDirections.Count);
                var direction = pathDirections[directionIndex];
                var isTarget = false;
                Match3Cell next = Cell;
                int link;
                do
                {
                    link = next.FieldLinks[(int) direction];
                    if (link == -1)
                    {
                        // continue in a do-while jumps to the condition, which ends the walk
                        // because link is -1.
                        continue;
                    }
                    next = Map[link];
                    path.Add(link);
                    if (Map.CanBeATarget(next))
                    {
                        lastStunnedCell = next;
                        // isTarget is never reset during a walk, so lastStunnedCell ends as the
                        // furthest target seen. For example, a target at step one followed by two
                        // non-targets still stops at four ids, with the step-one cell as the
                        // landing cell.
                        isTarget = true;
                    }
                } while (link != -1 && (path.Count <= Power || !isTarget));
                if (path.Count != 1 && isTarget)
                {
                    continue;
                }
                // A walk with no target discards its ids and its direction. If all four directions
                // fail, an empty path and a null lastStunnedCell are returned.
                path.Clear();
                lastStunnedCell = null;
                pathDirections.Remove(direction);
            } while (pathDirections.Count > 0 && lastStunnedCell == null);
            return path;
        }

        public override List<int> GetTargetsForView()
        {
            var list = new List<int>();
            foreach (var direction in _directions)
            {
                var cell = Cell;
                // A blocked step leaves cell unchanged, so later iterations in that direction add
                // nothing; the list holds at most twelve ids.
                for (int i = 0; i < Power; ++i)
                {
                    var link = cell.FieldLinks[(int) direction];
                    if (link != -1)
                    {
                        cell = Map[link];
                        list.Add(link);
                    }
                }
            }
            return list;
        }
    }
}
