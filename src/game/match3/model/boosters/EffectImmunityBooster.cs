/*
 * Gives an immunity effect to every simple or bonus element that has no effect yet, then resolves
 * the board without using a move. The target set is the whole field, so the tapped cell plays no
 * part.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    class EffectImmunityBooster : BoosterMatch3
    {
        public EffectImmunityBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
        }

        protected override void ActivateBooster(List<int> cells)
        {
            foreach (var cell in GetCells(cells[0]))
            {
                // Start time grows with distance from the field centre at 0.05 per unit, so the
                // effect spreads outward. A cell 2 units from the centre starts at 0.1.
                var time = (new Vector2(cell.Col, cell.Row) -
                            new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f))
                    .magnitude * 0.05f;
                cell.Element.StartTime = time;
                cell.Element.SetEffect("immunity", Map.Match3Repository.GetNode("effects/immunity"));
                cell.Element.CurrentEffect.CreaterBooster = this;
            }

            Map.GameMatch3NoStep();
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            return Map.GetAllCells(cell => (Map.IsSimple(cell) || Map.IsBonus(cell)) && !Map.IsHasEffect(cell)).ToList();
        }

        public override bool CheckAvailable()
        {
            // Available, and activatable, whenever at least one eligible element exists; GetCells
            // ignores the -1 id.
            return GetCells(-1).Count > 0;
        }

        public override bool CheckActivate(List<int> cells)
        {
            return GetCells(-1).Count > 0;
        }


        public override List<Match3Cell> GetCellsForView(int cellId)
        {
            return AllCellsForHilight();
        }
    }

}
