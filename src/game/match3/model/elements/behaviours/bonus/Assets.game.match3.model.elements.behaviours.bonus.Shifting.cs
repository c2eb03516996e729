/*
 * Shifting bonus: activation picks one friend id and collects every cell of that friend on the
 * map. It sorts them nearest first and activates them one after another, DamagePeriod apart,
 * ordinary elements before bonuses. SimpleShiftingInteraction holds the whole flow and is static
 * so it can take a pair of elements; Process calls it with no activator. ActivateDuration is
 * stretched when the targets need more time.
 */
namespace Assets.game.match3.model.elements.behaviours.bonus
{
    using System.Collections.Generic;
    using System.Linq;

    using Assets.game.match3.model.elements.behaviours.building;
    using Assets.game.match3.model.events;
    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.repositories;

    using UnityEngine;

    public class Shifting : BonusElementBase
    {
        #region Constructors

        #region Fields

        /// <summary>
        /// Seconds between successive target activations. This also sets the total activation time.
        /// </summary>
        public float DamagePeriod = 0.1f;

        #endregion

        public Shifting(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.AddBaseRule(ActionType.Cooldown, false);
            this.AddBaseRule(ActionType.Compare, false);
            this.CanCompare = false;

            this.CurrentCategory = this._elementEvent.bUseShifting;
            this.DirectionCreate = param.GetString("create_direction", string.Empty);
            this.SpriteKey = string.Format("element_shifting");
            this.ColorName = param.GetString("color", string.Empty);
            this.ActivateDuration = 1.2f;
            this.CreateDuration = 0.4f;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// With two elements, they are swapped if needed so that selfElement is the Shifting, and
        /// the activator's FriendId is used. With no activator or an empty FriendId, one is drawn
        /// at random from simple cells and from bonus cells of another type that carry a friend id;
        /// with no candidates it stays empty. UncheckNew and the random draw happen before the
        /// Shifting and Activate check.
        /// </summary>
        public static void SimpleShiftingInteraction(Match3Map map, ElementBase selfElement, ElementBase elementActivator)
        {
            map.UncheckNew();

            var friendId = string.Empty;
            if (elementActivator != null)
            {
                if (!(selfElement is Shifting))
                {
                    var temp = selfElement;
                    selfElement = elementActivator;
                    elementActivator = temp;
                }

                friendId = elementActivator.FriendId;
            }

            if (string.IsNullOrEmpty(friendId))
            {
                var foxCells = map.GetAllCells(cell => map.IsSimple(cell) || (map.IsBonus(cell) && !map.IsTypeOf(cell, selfElement.Type) && !string.IsNullOrEmpty(cell.Element.FriendId))).ToList();
                if (foxCells.Count > 0)
                {
                    friendId = foxCells[map.FrameworkRandom.FromRange(foxCells.Count, 0)].Element.FriendId;
                }
            }

            var shifting = selfElement as Shifting;
            if (shifting == null || !shifting.CanAction(ActionType.Activate))
            {
                return;
            }

            var startTime = shifting.StartTime;
            // Cells whose effect is flagged IgnoredByShifting are excluded.
            var cells = map.GetAllCells(cell => map.IsFriendOf(cell, friendId) && (cell.Element.CurrentEffect == null || (cell.Element.CurrentEffect != null && !cell.Element.CurrentEffect.IgnoredByShifting))).ToList();
            var activatedCells = new List<int>();
            foreach (var cell in cells)
            {
                activatedCells.Add(cell.Id);
                shifting.BonusTargets.Add(cell.Element);
            }

            // Targets are ordered nearest to the shifting cell first, by Euclidean distance.
            shifting.BonusTargets.Sort(
                (cell1, cell2) =>
                {
                    var vec = new Vector2(shifting.Cell.Row, shifting.Cell.Col);
                    var vec1 = new Vector2(cell1.Cell.Row, cell1.Cell.Col);
                    var vec2 = new Vector2(cell2.Cell.Row, cell2.Cell.Col);
                    var offset1 = vec1 - vec;
                    var offset2 = vec2 - vec;
                    if (offset1.magnitude < offset2.magnitude)
                    {
                        return -1;
                    }

                    return 1;
                });

            // With 15 targets the duration is 15 * 0.1 + 0.2 = 1.7 s, so ActivateDuration becomes
            // 1.7 and ActivateDelay grows by 0.5. With 10 targets it is exactly 1.2 and nothing
            // changes.
            var duration = shifting.BonusTargets.Count * shifting.DamagePeriod + 0.2f;
            if (duration > shifting.ActivateDuration)
            {
                var delay = duration - shifting.ActivateDuration;
                shifting.ActivateDuration = duration;
                shifting.ActivateDelay += delay;
            }

            // Activated cells are credited to the original activator if there is one, otherwise to
            // the shifting's cell.
            if (shifting.Cell.ActivatorCell != -1)
            {
                foreach (var activatedCell in activatedCells)
                {
                    map[shifting.Cell.ActivatorCell].ActivatedCells.Add(activatedCell);
                    map[activatedCell].ActivatorCell = shifting.Cell.ActivatorCell;
                }
            }
            else
            {
                foreach (var activatedCell in activatedCells)
                {
                    shifting.Cell.ActivatedCells.Add(activatedCell);
                    map[activatedCell].ActivatorCell = shifting.Cell.Id;
                }
            }

            selfElement.Event.Call(selfElement.CurrentCategory, selfElement, new ElementTargetParams(selfElement, ActionType.Activate, ActionType.None), null);

            selfElement.Cell.ClearElement(activatedCells);
            // The first target starts 0.4 s after startTime.
            var time = 0.4f;

            // Not bonus targets
            foreach (var element in shifting.BonusTargets)
            {
                if (element is BonusElementBase)
                {
                    continue;
                }

                if (shifting.CanAction(ActionType.Damage))
                {
                    map.ChainDamage(new List<int> { element.Cell.Id }, 1);
                }

                // The start time is assigned outright, not only raised. With startTime 5.0 the
                // first three ordinary targets start at 5.4, 5.5 and 5.6.
                element.StartTime = startTime + time;
                if (element.AnimationTarget != null)
                {
                    var buildingElement = element.AnimationTarget.TargetElement as BuildingElementBase;
                    if (buildingElement != null)
                    {
                        // The linked building gets 0.6 s extra destroy delay and duration before
                        // taking the shifting's damage. If its Hp is not 0 afterwards, the extra
                        // time is taken back, so only a building destroyed by this hit keeps it.
                        buildingElement.DestroyDelay += 0.6f;
                        buildingElement.DestroyDuration += 0.6f;
                        buildingElement.StartTime = element.StartTime;
                        buildingElement.SetDamage(selfElement.Damage * element.DamageModifier * map.GlobalDamageModifer, 0, -1);
                        if (buildingElement.Hp != 0)
                        {
                            buildingElement.DestroyDelay -= 0.6f;
                            buildingElement.DestroyDuration -= 0.6f;
                        }

                        buildingElement.Cell.ActivateElement();
                    }
                }

                // An effect that refuses Activate is destroyed instead of the element being
                // activated.
                if (element.CurrentEffect != null && !element.CurrentEffect.CheckRules(ActionType.Activate))
                {
                    element.CurrentEffect.DoDestroy();
                }
                else
                {
                    element.Cell.ActivateElement();
                }

                time += shifting.DamagePeriod;
            }

            // Bonus targets
            foreach (var element in shifting.BonusTargets)
            {
                if (element.Cell.IsEmpty)
                {
                    continue;
                }

                if (!(element is BonusElementBase))
                {
                    continue;
                }

                if (element.StartTime < startTime + time)
                {
                    element.StartTime = startTime + time;
                }

                element.Cell.ActivateElement();
                time += shifting.DamagePeriod;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Nothing happens when Destroy is not allowed, and without Activate the element is only
        /// cleared visually.
        /// </summary>
        protected override void Process()
        {
            if (!this.CanAction(ActionType.Destroy))
            {
                return;
            }

            if (this.CanAction(ActionType.Activate))
            {
                SimpleShiftingInteraction(this.Map, this, null);
            }
            else
            {
                this.Cell.ClearElement(visually: true);
            }
        }

        #endregion
    }
}
