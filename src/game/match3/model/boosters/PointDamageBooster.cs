/*
 * Damage booster that suggests the building nearest the board centre as its target and falls back
 * to the base DamageBooster choice when there are no buildings. A cell in the "empty" category
 * yields no affected cells; any other cell uses the base damage area.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class PointDamageBooster : DamageBooster    
    {
        public PointDamageBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {}

        public override List<int> GetTargetCells()
        {
            // Uses the same nearest-to-centre search as the other building boosters. The distance
            // is Euclidean over (column, row), and the first cell wins a tie.
            var src = Map.GetAllCells(Map.IsAnyBuilding).ToList();
            int index = -1;
            float minDistance = 9999;
            var center = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
            foreach (var cell in src)
            {
                var pos = new Vector2(cell.Col, cell.Row);
                var dist = (center - pos).magnitude;
                if (dist < minDistance) {
                    minDistance = dist;
                    index = cell.Id;
                }
            }
            if (index != -1) {
                return new List<int> { index };
            }
            // No building found, so the inherited target choice is used instead of an empty list.
            return base.GetTargetCells();
        }

        protected override List<Match3Cell> GetCells(int cellId) {
            // An "empty"-category cell produces no cells, so nothing is damaged or shown there.
            return Map.IsCategoryOf(Map[cellId], "empty") ? new List<Match3Cell>() : base.GetCells(cellId);
        }
    }
}
