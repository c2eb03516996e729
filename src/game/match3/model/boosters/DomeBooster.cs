/*
 * Places a dome over a 3x3 block at a random spot and removes it later. The constructor picks the
 * target cell, adds one step to MaxSteps and runs activation at once; activation resets the step
 * count and registers the booster with the map. The first SetState(true) marks the block's cells,
 * plus cells linked to elements inside it, with ParentDomeId, and raises a create event.
 * SetState(false) calls DestroySelf, which clears those marks and raises a destroy event.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    public class DomeBooster : StateOnCooldownBooster
    {
        public DomeBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            // dome_id defaults to 1. It is the value written into each covered cell's
            // UnderTheDomeId, where 0 means the cell has no dome.
            ParentDomeId = descrNode.GetInt("dome_id", 1);
            TargetId = GetTargetId();
            MaxSteps += 1;
            Activate(new List<int>());
        }

        public int ParentDomeId { get; private set; }
        public int TargetId;
        public List<Match3Cell> Targets = new List<Match3Cell>();
        private bool _started;

        protected override void ActivateBooster(List<int> cells)
        {
            // Steps restart from MaxSteps, which the constructor has already raised by one.
            Steps = MaxSteps;
            IsUsed = false;
            IsActive = true;
            Map.AddBooster(this);
        }

        protected override void SetState(bool state)
        {
            if (state)
            {
                // The _started guard means only the first true state places the dome. Later calls
                // leave Targets unchanged, so no cell is added twice.
                if (_started)
                {
                    return;
                }

                _started = true;
                Targets.AddRange(GetCells(TargetId));

                foreach (var target in Targets)
                {
                    target.UnderTheDomeId = ParentDomeId;
                }

                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterCreate));
            }
            else
            {
                DestroySelf();
            }
        }

        public void DestroySelf()
        {
            // _started stays true here, so a later SetState(true) will not place the dome again.
            IsActive = false;
            IsUsed = true;
            foreach (var target in Targets)
            {
                target.UnderTheDomeId = 0;
            }

            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy));
        }

        public override void ProcessIteration()
        {
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            var centerCell = Map[cellId];
            var result = new List<Match3Cell>();
            // The block runs from the target cell toward higher rows and columns and is clipped at
            // the field edge. A target on the last row yields only one row of up to 3 cells.
            for (var x = centerCell.Row; x < centerCell.Row + 3; x++)
            {
                for (var y = centerCell.Col; y < centerCell.Col + 3; y++)
                {
                    if (x < Match3Map.Height && y < Match3Map.Width)
                    {
                        var cellToDmg = Map[Map.KeysMassive[x, y]];
                        // Cells already under a dome, whether from this one or another, are
                        // skipped.
                        if (cellToDmg.UnderTheDomeId == 0)
                        {
                            result.Add(cellToDmg);
                        }
                    }
                }
            }

            // Cells listed in an element's LinkedCells join the dome once each, even when they lie
            // outside the 3x3 block.
            var linkedCells = new List<Match3Cell>();
            foreach (var cell in result)
            {
                if (cell.Element != null && cell.Element.LinkedCells != null)
                {
                    foreach (var cellId2 in cell.Element.LinkedCells)
                    {
                        if (!result.Contains(Map[cellId2]) && !linkedCells.Contains(Map[cellId2]))
                        {
                            linkedCells.Add(Map[cellId2]);
                        }
                    }
                }
            }
            result.AddRange(linkedCells);
            return result;
        }

        private int GetTargetId()
        {
            // Row and column are drawn by the framework random from fixed ranges, then mapped to a
            // cell id through KeysMassive.
            var x = Map.FrameworkRandom.FromRange(7, 0);
            var y = Map.FrameworkRandom.FromRange(6, 0);
            return Map.KeysMassive[x, y];
        }

        public override List<Match3Cell> GetCellsForView(int cellId)
        {
            // Before placement the base view cells are returned; after it, the cells actually
            // covered.
            return _started ? Targets : base.GetCellsForView(cellId);
        }
    }
}
