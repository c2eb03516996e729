/*
 * Makes one chosen building take multiplied damage until it is hit or disappears. ActivateBooster
 * stores the building and its Hp and sets the building's DamageModifier. Each SetState(true) ends
 * the booster early once the Hp has dropped below the stored value or no building was stored.
 * Ending resets the modifier and raises a destroy event. The remaining overrides steer targeting
 * and highlighting toward buildings, with the building nearest the field centre as the default
 * target.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using UniLinq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    class IncGetDamageBooster : StateOnCooldownBooster
    {
        public IncGetDamageBooster(Match3Map map, string id,
            RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
            DamageModifier = descrNode.GetInt("damage_modifier", 1);
        }

        public int DamageModifier { get; private set; }

        private BuildingElementBase _target;
        private int _targetHp;

        protected override void ActivateBooster(List<int> cells)
        {
            var cell = Map[cells[0]];
            // If the cell holds no building, no target is stored, and the next SetState(true) ends
            // the booster.
            if (Map.NotEmpty(cell) && Map.IsAnyBuilding(cell))
            {
                _target = cell.Element as BuildingElementBase;
                // This Hp snapshot is the reference used to detect the first hit.
                _targetHp = _target.Hp;
                _target.DamageModifier = DamageModifier;
            }
            
            base.ActivateBooster(cells);
        }
        
        protected override void SetState(bool state)
        {
            if (state)
            {
                if (_target == null || _target.Hp < _targetHp)
                {
                    // Ending early runs the false branch, which resets the modifier and raises the
                    // destroy event; the booster is then marked used.
                    IsActive = false;
                    SetState(false);
                    IsUsed = true;
                }
            }
            else
            {
                if (_target != null)
                {
                    _target.ResetDamageModifier();
                }

                _target = null;
                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy));
            }
        }

        public override bool CheckActivate(List<int> cells)
        {
            var cell = Map[cells[0]];
            return Map.IsAnyBuilding(cell);
        }

        public override List<int> GetTargetCells()
        {
            // Every building on the field is a candidate. The strict less-than keeps the first of
            // several cells at equal distance, and a field with no buildings yields an empty list.
            var cells = Map.GetAllCells(Map.IsAnyBuilding).ToList();

            var minCellId = -1;
            var minDistance = 9999f;
            var centerOfField = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
            foreach (var cell in cells)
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

        public override int GetArrowTargetCell(int cellId)
        {
            var cell = Map[cellId];
            // When the element points to its own Cell, the arrow aims at that cell rather than the
            // tapped one.
            if (cell.Element != null && cell.Element.Cell != null)
            {
                return cell.Element.Cell.Id;
            }

            return base.GetArrowTargetCell(cellId);
        }

        public override List<Match3Cell> GetTargetCellsForHilight(List<int> cells = null)
        {
            return Map.GetAllCells(Map.IsAnyBuilding).ToList();
        }

        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            var result = new List<Match3Cell>();
            // Reads the tapped cell's element directly, so the cell must hold an element with
            // LinkedCells. The result is the cells listed there.
            var linked = Map[cellId].Element.LinkedCells;
            foreach (var cell2 in linked)
            {
                result.Add(Map[cell2]);
            }

            return result;
        }
    }
}
