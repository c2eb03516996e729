/*
 * Resolves a swap of a lined element with a shifting element. After the swap, the lined element
 * supplies the friend id and the shifting element collects every friend cell as a bonus target,
 * farthest first. Each plain target that can be destroyed becomes a new lined element, with
 * directions alternating from a random start. Bonus targets activate afterwards on the same
 * staggered clock. The new lined elements are then ordered by row, and each one's effect receives
 * its index and an extra 0.3 s per step.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using UniLinq;
using Assets.game.match3.model.elements.effects;
using System;

namespace Assets.game.match3.model.elements.InteractionVariants
{
	public class LinedShiftingInteraction : InteractionBase
    {
        #region Constructor
        public LinedShiftingInteraction(string id, RawNode rawNode, Match3Map map) : base(id, rawNode, map)
        {
            ActivateDuration = rawNode.GetFloat("activate_duration", 1.5f);
            // Fixed, not read from the node; the staggering below uses the shifting element's own
            // DamagePeriod instead.
            DamagePeriod = 0.3f;
        }
        #endregion Constructor

        #region Properties
        public float DamagePeriod {
            get;
            protected set;
        }

        public float ActivateDuration
        {
            get;
            protected set;
        }
        #endregion Properties

        #region Logick
        public override bool Check(Match3Cell cell, Match3Cell cellActivator)
        {

            if (!base.Check(cell, cellActivator))
            {
                return false;
            }

            // Accepts the pair in either order, one lined and one shifting.
            return Map.IsTypeOf(cell, "lined") && Map.IsTypeOf(cellActivator, "shifting") ||
                   Map.IsTypeOf(cellActivator, "lined") && Map.IsTypeOf(cell, "shifting");
        }

        public override void Process(Match3Cell cell, Match3Cell cellActivator)
        {
            base.Process(cell, cellActivator);

            Map.UncheckNew();

            var buffer = cell.Element;
            cell.SetElement(cellActivator.Element);
            cellActivator.SetElement(buffer);

            Shifting shifting;
            string friendId;

            // Decided after the swap, so friendId always comes from the lined element and shifting
            // from the other cell.
            if (Map.IsTypeOf(cell, "shifting"))
            {
                friendId = cellActivator.Element.FriendId;
                shifting = cell.Element as Shifting;
            }
            else
            {
                friendId = cell.Element.FriendId;
                shifting = cellActivator.Element as Shifting;
            }

            // Taken before the shifting cell is cleared; all target start times are offsets from
            // it.
            float activateTime = shifting.StartTime;

            // Every cell the map treats as a friend of the lined element's id becomes a target.
            var targets = Map.GetAllCells(tcell => Map.IsFriendOf(tcell, friendId)).ToList();
            List<int> targetIds = new List<int>();
            foreach (var target in targets) {
                targetIds.Add(target.Id);
                shifting.BonusTargets.Add(target.Element);
            }
            // Sorted farthest first from the shifting element. Equal distances return 0, so their
            // order is not defined.
            shifting.BonusTargets.Sort((element1, element2) => {
                Vector2 shiftingPos = new Vector2(shifting.Cell.Row,
                                                  shifting.Cell.Col);
                Vector2 position1 = new Vector2(element1.Cell.Row,
                                                element1.Cell.Col);
                Vector2 position2 = new Vector2(element2.Cell.Row,
                                                element2.Cell.Col);
                var diff1 = position1 - shiftingPos;
                return (position2 - shiftingPos).magnitude.CompareTo(diff1.magnitude);
            });
            shifting.Event.Call(
                shifting.CurrentCategory,
                shifting,
                new ElementTargetParams(
                    shifting,
                    ActionType.Activate,
                    ActionType.None,
                    null,
                    -1,
                    false
                )
            );

            // Clears the shifting cell and hands it the ids of all targets.
            shifting.Cell.ClearElement(targetIds, true);

            // Picks the first direction at random; the flip below then alternates h and v across
            // the converted elements.
            bool horizontal = Map.FrameworkRandom.FromRange(100, 0) > 50;
            float timeBufer = 0.1f;

            List<ElementBase> processedElements = new List<ElementBase>();

            foreach (var element in shifting.BonusTargets) {
                if (element is BonusElementBase) {
                    continue;
                }
                var cell1 = element.Cell;
                // Start times step by the shifting element's DamagePeriod from 0.1, e.g. with 0.3
                // they fall at activateTime + 0.1, + 0.4, + 0.7.
                element.StartTime = activateTime + timeBufer;
                timeBufer = timeBufer + shifting.DamagePeriod;

                // Elements that cannot be destroyed still take their slot in the stagger but are
                // only activated, not converted.
                if (!element.CanAction(ActionType.Destroy)) {
                    element.Cell.ActivateElement();
                    continue;
                }

                string direction = horizontal ? "h" : "v";

                horizontal = !horizontal;

                Dictionary<string, object> alterationParams = new Dictionary<string, object>();
                alterationParams["friendId"] = friendId;
                alterationParams["color"] = element.ColorName;
                alterationParams["direction"] = direction;
                alterationParams["create_direction"] = direction;

                // Set on the old element just before it is replaced, giving it 0.3 s more before
                // it is destroyed.
                element.DestroyDelay = element.DestroyDelay + 0.3f;
                cell1.Element.ClearEffect();
                // The new lined element gets the friend id, the old element's color and the chosen
                // direction.
                cell1.SetElement("lined", Map.Match3Repository.GetNode("elements/lined"), 
                                 new RawNode(alterationParams), Map);
                cell1.Element.SetEffect("lined_shifting_activate", 
                                        Map.Match3Repository.GetNode("effects/lined_shifting_activate"));
                processedElements.Add(cell1.Element);
            }

            // Orders the new lined elements by row so the effect index below grows from top to
            // bottom.
            processedElements.Sort((element1, element2) => element1.Cell.Row.CompareTo(element2.Cell.Row));

            foreach (var element in shifting.BonusTargets) {
                if (!element.Cell.IsEmpty && element is BonusElementBase) {
                    // Bonuses follow on after every plain target, continuing the same timeBufer; a
                    // bonus already scheduled later keeps its start time.
                    if (element.StartTime < activateTime + timeBufer) {
                        element.StartTime = activateTime + timeBufer;
                    }

                    element.Cell.ActivateElement();

                    timeBufer = timeBufer + shifting.DamagePeriod;
                }
            }

            // Runs after all start times are set.
            Map.SetMaxTimeAllCells();

            int i = 0;

            foreach (var element in processedElements) {
                if (element == null) {
                    continue;
                }

                LinedShiftingActivateEffect effect = element.CurrentEffect as LinedShiftingActivateEffect;
                // The i-th element in row order gets index i and starts 0.3 × i later, e.g. the
                // third starts 0.6 s after its staggered time.
                effect.TargetIteration = i;
                element.StartTime += 0.3f * i;
                ++i;
            }
        }
        #endregion Logick
    }
}
