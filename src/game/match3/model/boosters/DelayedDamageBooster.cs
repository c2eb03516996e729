/*
 * Reserves a rectangle of cells around a chosen centre when the booster is used, and damages them
 * later, when the cooldown state is switched off. ActivateBooster stores the rectangle in
 * TargetCells and hands over to the cooldown base. SetState(false) then raises an activate event,
 * hits every non-empty reserved cell, raises a destroy event and empties the list. New rectangles
 * skip cells already reserved by boosters sharing this Id. GetTargetCells offers the free cell
 * closest to the field centre as a default target.
 */
using System;
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    class DelayedDamageBooster : StateOnCooldownBooster
    {
        protected List<Match3Cell> TargetCells = new List<Match3Cell>();

        public DelayedDamageBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
            // Damage and rectangle size come from the description node; each defaults to 1, which
            // gives a single-cell strike of 1 damage.
            Damage = descrNode.GetInt("damage", 1);
            Height = descrNode.GetInt("height", 1);
            Width = descrNode.GetInt("width", 1);
        }

        public int Damage { get; protected set; }
        public int Height { get; protected set; }
        public int Width { get; protected set; }

        protected override void ActivateBooster(List<int> cells)
        {
            // The cells to hit are fixed now, at use time. SetState(false) reads TargetCells
            // later, when the cooldown ends.
            TargetCells = GetCells(cells[0]);
            base.ActivateBooster(cells);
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
                    // Buildings are hit at the cell's own StartTime. For any other element, the
                    // element's StartTime is pushed 0.5 later and that new value is used, so an
                    // element at 0.2 is hit at 0.7.
                    var targetCellTime = cell.Element is BuildingElementBase
                        ? cell.StartTime
                        : (cell.Element.StartTime += 0.5f);
                    BuildingElementBase.DamageBuilding(Map, cell.Id, Damage, targetCellTime);
                    cell.ActivateElement();
                    cell.StartTime += 1;
                }
            }

            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map,
                new BoosterParams(this, ActionType.BoosterDestroy, true));
            // A fresh list releases the reserved cells, so GetIgnoreCells stops excluding them
            // from later rectangles.
            TargetCells = new List<Match3Cell>();
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            var centerCell = Map[cellId];
            var result = new List<Match3Cell>();
            var centerOffsetX = 0.0f;
            var centerOffsetY = 0.0f;
            if (Height % 2 == 0)
            {
                centerOffsetX = 0.5f;
            }

            if (Width % 2 == 0)
            {
                centerOffsetY = 0.5f;
            }

            var ignoreCells = GetIgnoreCells();
            // Rows span Width and columns span Height around the centre. For size 3 at row 4 the
            // range is (int)3 to (int)5, so rows 3 to 5. For an even size of 2, 0.5 is added,
            // giving (int)4 to (int)5, so rows 4 and 5; even sizes therefore extend toward higher
            // indices.
            for (var x = (int) (centerCell.Row - (Width - 1) / 2.0f + centerOffsetY);
                x <= (int) (centerCell.Row + (Width - 1) / 2.0f + centerOffsetY);
                x++)
            {
                for (var y = (int) (centerCell.Col - (Height - 1) / 2.0f + centerOffsetX);
                    y <= (int) (centerCell.Col + (Height - 1) / 2.0f + centerOffsetX);
                    y++)
                {
                    // Indices outside the field are dropped, such as row -1 produced by a size-3
                    // rectangle centred on row 0. Edge rectangles shrink instead of failing.
                    if (x < Match3Map.Height && y < Match3Map.Width && x >= 0 && y >= 0)
                    {
                        var cellToDamage = Map[Map.KeysMassive[x, y]];
                        if (!ignoreCells.Contains(cellToDamage))
                        {
                            result.Add(cellToDamage);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the id of the free cell nearest the field centre, comparing (Col, Row) with
        /// (Width/2, Height/2). With the centre at (3.5, 3.5), the four cells around it tie at
        /// about 0.71, and the strict less-than keeps the first one enumerated. Returns an empty
        /// list when every cell is reserved.
        /// </summary>
        public virtual List<int> GetTargetCells()
        {
            var ignoreCells = GetIgnoreCells();
            var cells = Map.GetAllCells();
            var availableCells = new List<Match3Cell>();
            foreach (var cell in cells)
            {
                if (!ignoreCells.Contains(cell))
                {
                    availableCells.Add(cell);
                }
            }

            var minCellId = -1;
            var minDistance = 9999f;
            var centerOfField = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
            foreach (var cell in availableCells)
            {
                var cellPosition = new Vector2(cell.Col, cell.Row);
                var distance = (centerOfField - cellPosition).magnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    minCellId = cell.Id;
                }
            }

            if (minCellId != -1)
            {
                var target = new List<int>();
                target.Add(minCellId);
                return target;
            }

            return new List<int>();
        }

        private List<Match3Cell> GetIgnoreCells()
        {
            var ignoreCells = new List<Match3Cell>();
            // Only boosters whose Id equals this one's contribute. Each is read as a
            // DelayedDamageBooster, and its TargetCells are added to the excluded set.
            foreach (var booster in Map.Boosters)
            {
                if (booster.Id != Id)
                {
                    continue;
                }

                var ignoreBooster = booster as DelayedDamageBooster;
                foreach (var ignoreCell in ignoreBooster.TargetCells)
                {
                    ignoreCells.Add(ignoreCell);
                }
            }

            return ignoreCells;
        }

        public override bool CheckActivate(List<int> cells)
        {
            if (cells.Count == 0)
            {
                return false;
            }

            // Activation is allowed only if the rectangle around the tapped cell keeps at least
            // one in-field cell that is not reserved.
            var targetCells = GetCells(cells[0]);

            return targetCells.Count > 0;
        }

        /// <summary>
        /// No per-iteration work is done; the damage happens only in SetState(false).
        /// </summary>
        public override void ProcessIteration()
        {
        }
    }
}
