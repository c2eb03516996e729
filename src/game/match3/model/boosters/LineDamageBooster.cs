/*
 * Strikes a full row or column through the tapped cell, one cell at a time with a growing delay,
 * then resolves the board without using a move.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    class LineDamageBooster : DamageBooster
    {
        public LineDamageBooster(Match3Map map, string id,
            RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
            // "h" selects the tapped cell's row; any other value selects its column.
            Direction = descrNode.GetString("direction", "h");
        }

        public string Direction { get; private set; }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            if (Direction == "h")
            {
                return Map.GetAllCells(obj => Map[cellId].Row == obj.Row).ToList();
            }
            else
            {
                return Map.GetAllCells(obj => Map[cellId].Col == obj.Col).ToList();
            }
        }

        protected override void ActivateBooster(List<int> cells)
        {
            // Delays start at 0.08 and grow by 0.05 per cell, in the order GetCells returns them,
            // so the third cell starts at 0.18.
            var time = 0.08f;
            foreach (var cell in GetCells(cells[0]))
            {
                cell.StartTime = time;
                BuildingElementBase.DamageBuilding(Map, cell.Id, Damage, cell.StartTime);
                if (cell.Element != null)
                {
                    cell.Element.StartTime = time;
                    // Buildings and elements that cannot be destroyed are activated. Other
                    // elements are cleared with the "Line_Damage" tag.
                    if (cell.Element is BuildingElementBase || !cell.IsDestroyable())
                    {
                        cell.ActivateElement();
                    }
                    else
                    {
                        cell.ClearElement(null, true, "Line_Damage");
                    }
                }
                else
                {
                    // Cells without an element get ActivateTrigger instead.
                    cell.ActivateTrigger();
                }

                time += 0.05f;
            }

            Map.GameMatch3NoStep();
        }
    }
}
