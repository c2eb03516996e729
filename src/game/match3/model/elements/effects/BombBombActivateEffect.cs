/*
 * The blast of a bomb-on-bomb combination. It hits every cell returned by GetAnySquareLinks(2,
 * map) around the element it is attached to. Process removes the element and its effect, then
 * ActivateBombBomb damages each building once and activates the targets with a delay that grows
 * with distance. Bonus cells are activated in a second pass, after all other cells. FirstBlast
 * decides whether the blast fires on an iteration or on a step.
 */
using Assets.game.match3.model.elements.effects;
using assets.framework.core.events;
using UnityEngine;

using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using System.Collections.Generic;

namespace Assets.game.match3.model.elements.effects
{
    public class BombBombActivateEffect : EffectBase
    {
        public BombBombActivateEffect(string id, RawNode param) : base(id, param)
        {
            AnimationEffect = param.GetString("effect");
            // Base damage, read from "damage" with a default of 5; it falls by one per whole cell
            // of distance.
            Damage = param.GetInt("damage", 5);
            DestroyDuration = 0.8f;
            FirstBlast = true;
            rules.Add(ActionType.GetDamage, false);
            rules.Add(ActionType.Destroy, false);
            rules.Add(ActionType.Activate, false);
            rules.Add(ActionType.Compare, false);
        }

        /// <summary>
        /// True fires the blast from OnIteration, false from OnStep; being public, it can be
        /// switched from outside.
        /// </summary>
        public bool FirstBlast;
        public int Damage { get; private set; }

        protected override void OnIteration()
        {
            if (FirstBlast) Process();
        }

        protected override void OnStep()
        {
            if (!FirstBlast) Process();
        }

        private void Process()
        {
            var cell = SelfElement.Cell;
            var map = SelfElement.Map;
            // The element's own damage modifier times the map-wide one, used as an integer
            // multiplier below.
            var damageModifer = SelfElement.DamageModifier*map.GlobalDamageModifer;
            var start = SelfElement.StartTime;
            var targetIds = cell.GetAnySquareLinks(2,map);
            SelfElement.Event.Call(SelfElement.CurrentCategory, SelfElement,
                                   new ElementTargetParams(SelfElement, ActionType.Activate, ActionType.Destroy,
                                                           targetIds), null);

            // The effect and the source element are removed before the targets are activated.
            SelfElement.ClearEffect();
            cell.ClearElement();
            cell.ActivateTrigger();

            ActivateBombBomb(
                map,
                cell,
                targetIds,
                start, 
                damageModifer
            );
        }

        void ActivateBombBomb(Match3Map map, Match3Cell cell, List<int> targetIds, float startTime, int damageModifer)
        {
            // The center cell is taken out so the bomb does not target itself.
            targetIds.Remove(cell.Id);
            targetIds.Sort((id1, id2) =>
            {
                var gm1 = GetCellsMagnitude(cell, map[id1]);
                var gm2 = GetCellsMagnitude(cell, map[id2]);
                // Sorts farthest first. Equal distances return 0, so their order is not
                // defined.
                return gm2.CompareTo(gm1);
            });

            // A building that covers several cells appears more than once in targetIds; this list
            // makes sure it is damaged only once.
            var damagedBuilding = new List<ElementBase>();
 
            foreach (var targetId in targetIds)
            {
                var targetCell = map[targetId];
                // Bonus cells are skipped here and handled in the second loop, so they go off
                // after every other cell.
                if (map.IsBonus(targetCell)) continue;

                var magnitude = GetCellsMagnitude(cell, targetCell);

                if (map.IsAnyBuilding(targetCell) && !damagedBuilding.Contains(targetCell.Element))
                {
                    // For example, with Damage 5 and modifier 1, an adjacent cell (distance 1)
                    // takes 5 and a corner two cells out (distance about 2.83, truncated to 2)
                    // takes 4.
                    var damage = (Damage - (int)magnitude + 1) * damageModifer;
                    // The damage lands 0.6 seconds after the start, plus 0.05 seconds per unit of
                    // distance.
                    BuildingElementBase.DamageBuilding(map, targetId, damage, startTime + 0.6f + magnitude * 0.05f);
                    damagedBuilding.Add(targetCell.Element);
                }

                ActivateTargetElement(map, targetCell, startTime,  magnitude * 0.05f);
            }

            foreach (var targetId in targetIds)
            {
                var targetCell = map[targetId];
                if (!map.IsBonus(targetCell)) continue;

                var magnitude = GetCellsMagnitude(cell, targetCell);
 
                ActivateTargetElement(map, targetCell, startTime, magnitude * 0.05f);
            }
        }

        /// <summary>
        /// Time values are only raised, never lowered, so a target already scheduled later keeps
        /// its later start.
        /// </summary>
        void ActivateTargetElement(Match3Map map, Match3Cell targetCell, float time, float delay)
        {
            if (!targetCell.IsEmpty)
            {
                // Non-bonus elements lose their animation target; bonus elements keep theirs.
                if (!map.IsBonus(targetCell))
                    targetCell.Element.AnimationTarget = null;

                targetCell.Element.DestroyDelay = 0;
                // Keeps the longer of the element's own destroy time and the blast's remaining
                // time; for example 0.8 - 0.6 + 0.1 gives 0.3.
                targetCell.Element.DestroyDuration = Mathf.Max(targetCell.Element.DestroyDuration,
                                                               DestroyDuration - 0.6f + delay);

                if (targetCell.Element.StartTime < time + 0.6f + delay)
                    targetCell.Element.StartTime = time + 0.6f + delay;

                targetCell.ActivateElement();
            }
            else
            {
                // An empty cell still gets the delayed start time, and its trigger is fired.
                if(targetCell.StartTime < time + 0.6f + delay)
                    targetCell.StartTime = time + 0.6f + delay;

                targetCell.ActivateTrigger();
            }
        }

        /// <summary>
        /// Straight-line distance in row and column units; for example (0, 0) to (2, 1) gives about
        /// 2.24.
        /// </summary>
        static float GetCellsMagnitude(Match3Cell cell, Match3Cell otherCell)
        {
            var cellPoint = new Vector2(cell.Row,cell.Col);
            var otherPoint = new Vector2(otherCell.Row, otherCell.Col);
            return (otherPoint - cellPoint).magnitude;
        }
    }
}
