/*
 * Replaces one chosen cell's element with the element type named in the description, then runs the
 * no-move cycle on the board. For lined and bomb, the new element's parameters take the target's
 * own friend id and color when the target is simple or a non-Shifting bonus. Otherwise they take a
 * random simple element. GetTargetCells picks the destroyable non-building cell nearest the board
 * center, and CheckActivate accepts such a cell or an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.users;
using Assets.game.match3.model.elements.behaviours.bonus;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class AddElementBooster : BoosterMatch3
    {
        public string ElementTitle;
        /// <summary>
        /// _param is a field, so values written by one activation stay for the next. Titles other
        /// than lined and bomb get whatever it holds, starting from the defaults below.
        /// </summary>
        private readonly Dictionary<string, object> _param;
        public int IngectionsCount = 1;

        public AddElementBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            ElementTitle = descrNode.GetString("element", string.Empty);

            _param = new Dictionary<string, object>
            {
                {"friendId", "0"},
                {"color", "blue"},
                {"direction", "v"},
                {"create_direction", "v"}
            };
        }

        /// <summary>
        /// Returns grey for -1, an empty cell, or any cell that is neither simple nor a
        /// non-Shifting bonus. Otherwise it returns the element's color name, or grey when that is
        /// empty.
        /// </summary>
        public override string GetColorBackground(int cellId)
        {
            if (cellId == -1 || Map[cellId].IsEmpty)
            {
                return "grey";
            }

            var cell = Map[cellId];
            if (Map.IsSimple(cell) || (Map.IsBonus(cell) && !(cell.Element is Shifting)))

            {
                return !string.IsNullOrEmpty(cell.Element.ColorName) ? cell.Element.ColorName : "grey";
            }

            return "grey";
        }

        protected override void ActivateBooster(List<int> cells)
        {
            var targetCell = Map[cells[0]];

            if (ElementTitle == "lined")
            {
                var friendId = !Map.IsSimple(targetCell) && (!Map.IsBonus(targetCell) || targetCell.Element is Shifting)
                    ? Map.ElementsGenerator.GetRandomSimple()
                    : targetCell.Element.FriendId;
                var color = Map.Match3Repository.GetNode("elements/" + friendId, '/').GetString("color", string.Empty);
                // Picks h when the roll is at most 50 and v otherwise; direction and
                // create_direction get the same value.
                var dir = Map.FrameworkRandom.FromRange(100, 0) <= 50 ? "h" : "v";
                _param["friendId"] = friendId;
                _param["color"] = color;
                _param["direction"] = dir;
                _param["create_direction"] = dir;
            }

            if (ElementTitle == "bomb")
            {
                var friendId = !Map.IsSimple(targetCell) && (!Map.IsBonus(targetCell) || targetCell.Element is Shifting)
                    ? Map.ElementsGenerator.GetRandomSimple()
                    : targetCell.Element.FriendId;
                var color = Map.Match3Repository.GetNode("elements/" + friendId, '/').GetString("color", string.Empty);
                _param["friendId"] = friendId;
                _param["color"] = color;
            }

            // The old element gets a start time of 0.25 before it is cleared, and the cell's own
            // start time is set to 0 for the new element.
            if (targetCell.Element != null)
            {
                targetCell.Element.StartTime = 0.25f;
            }
            
            targetCell.ClearElement(null, true, string.Empty, false);
            targetCell.StartTime = 0;
            targetCell.SetElement(ElementTitle, Map.Match3Repository.GetNode("elements/" + ElementTitle, '/'), new RawNode(_param), Map, true);
            Map.GameMatch3NoStep();
        }

        public override bool CheckActivate(List<int> cells)
        {
            // False for a null or empty list; only the first cell is checked.
            return cells != null && cells.Count > 0 && ((!Map.IsAnyBuilding(Map[cells[0]]) && Map[cells[0]].IsDestroyable()) || Map[cells[0]].IsEmpty);
        }

        public override List<int> GetTargetCells()
        {
            var targetable = new List<Match3Cell>();

            var cells = Map.GetAllCells(Map.NotEmpty).ToList();
            foreach (var cell in cells)
            {
                if (!Map.IsAnyBuilding(Map[cell.Id]) && Map[cell.Id].IsDestroyable())
                {
                    targetable.Add(cell);
                }
            }

            var res = -1;
            var distance = 9999f;
            // Column is x and row is y. With Width and Height of 8 the center is (4, 4), so the
            // cell at column 4, row 4 has distance 0 and wins.
            var center = new Vector2((Match3Map.Width)/ 2f, (Match3Map.Height)/ 2f);
            foreach (var cell in targetable)
            {
                var pos = new Vector2(cell.Col, cell.Row);
                var d = (center - pos).magnitude;
                // The strict comparison keeps the first cell found among equally near ones. With
                // no candidate the result is an empty list.
                if (d >= distance)
                {
                    continue;
                }

                distance = d;
                res = cell.Id;
            }

            return res != -1 ? new List<int> { res } : new List<int>();
        }
    }
}
