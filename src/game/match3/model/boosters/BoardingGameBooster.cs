/*
 * A cooldown booster that places boarding elements onto the board once per step while active. Its
 * constructor activates it and registers it with the map. Each ProcessStep then calls SetState,
 * which does nothing while a boarding cell is on the field. Otherwise SetState puts back any
 * boarding element that still has a cell, or spends one injection to place the next element from
 * Map.BoardingElements on a target cell. When the injections run out, the booster is marked used
 * and inactive.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    public class BoardingGameBooster : StateOnCooldownBooster
    {
        /// <summary>
        /// Extra delay for the next placement only; it is reset to 0 right after one element uses
        /// it.
        /// </summary>
        public float OnceDelay = 0;
        public int IngectionsCount = 1;

        public BoardingGameBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            Activate(new List<int>());
        }

        protected override void SetState(bool state)
        {
            if (!state)
            {
                return;
            }

            if (Map.GetAllCells(Map.IsBoarding).Any())
            {
                return;
            }

            var anyBoarded = false;
            // Iterates over a copy because placed elements are removed from Map.BoardingElements
            // inside the loop.
            var elements = Map.BoardingElements.ToList();
            foreach(var el in elements)
            {
                if (el.Cell == null)
                {
                    continue;
                }
                anyBoarded = true;
                el.IsNew = false;
                el.Cell.Element.IsNew = false;
                // The replaced element is kept as OldElement and starts 1.8 after the boarding
                // element.
                el.OldElement = el.Cell.Element;
                el.StartTime = Map.MaxTime() + OnceDelay;
                el.Cell.Element.StartTime = Map.MaxTime() + OnceDelay + 1.8f;
                OnceDelay = 0;
                el.Cell.ClearElement(null, false, string.Empty, true);
                el.Cell.SetElement(el, true, true);

                Map.BoardingElements.Remove(el);
            }
            // Putting back existing elements uses up this step, so no injection is spent.
            if (anyBoarded)
            {
                return;
            }
            
            IngectionsCount--;
            var cells = GetCells(-1);
            // The injection count is lowered first, so a count of 4 drops to 3 and uses cell 35;
            // any other count picks a random target cell.
            var cell2 = IngectionsCount == 3 ? Map[35] : cells[Map.FrameworkRandom.FromRange(cells.Count - 1, 0)];
            var el2 = Map.BoardingElements.First();
            el2.IsNew = false;
            cell2.Element.IsNew = false;
            el2.OldElement = cell2.Element;
            el2.StartTime = Map.MaxTime() + OnceDelay;
            OnceDelay = 0;
            cell2.StartTime = cell2.Element.StartTime;
            cell2.ClearElement(null, false, string.Empty, true);
            cell2.SetElement(el2, true, true);
            Map.BoardingElements.Remove(el2);
            // At zero injections the booster stops acting.
            if (IngectionsCount <= 0)
            {
                IsActive = false;
                IsUsed = true;
            }
        }

        /// <summary>
        /// Resets the cooldown steps to MaxSteps and registers the booster with the map again.
        /// </summary>
        protected override void ActivateBooster(List<int> cells)
        {
            Steps = MaxSteps;
            IsUsed = false;
            IsActive = true;
            Map.AddBooster(this);
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            return Map.GetAllCells(Map.CanBeATarget).ToList();
        }

        public override void ProcessStep()
        {
            SetState(IsActive && !IsUsed);
        }

        /// <summary>
        /// Available and activatable whenever the map has any cell that can be a target.
        /// </summary>
        public override bool CheckAvailable()
        {
            return GetCells(-1).Any();
        }

        public override bool CheckActivate(List<int> cells)
        {
            return GetCells(-1).Any();
        }

        /// <summary>
        /// Does nothing on each cascade pass.
        /// </summary>
        public override void ProcessIteration()
        {
        }
    }
}
