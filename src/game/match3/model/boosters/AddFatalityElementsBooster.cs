/*
 * Turns random simple cells into lined elements, one per remaining move, then runs the no-move
 * cycle on the board. Each new element keeps the replaced element's id and color. It gets the next
 * direction in a v/h alternation that starts at a random index. It also scores the step points for
 * its cell, both on the element and on the map.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using assets.framework.core.models;

namespace Assets.game.match3.model.boosters
{
    internal class AddFatalityElementsBooster : BoosterMatch3
    {
        public string ElementTitle;
        private Dictionary<string, object> _param;
        public int IngectionsCount = 1;

        public AddFatalityElementsBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            // The element type is fixed here rather than read from the description node.
            ElementTitle = "lined";
        }

        protected override void ActivateBooster(List<int> cells)
        {
            var accessibleCells = Map.GetAllCells(Map.IsSimple).ToList();
            var steps = Map.Steps;
            var dires = new List<string>
            {
                "v",
                "h"
            };

            var count = dires.Count;
            var nextDir = Map.FrameworkRandom.FromRange(count, 0);

            // Stops after Map.Steps cells or when no simple cell is left. Each chosen cell is
            // removed from the list, so none is picked twice.
            for (var i = 0; i < steps && accessibleCells.Count > 0; i++)
            {
                var targetCell = accessibleCells[Map.FrameworkRandom.FromRange(accessibleCells.Count, 0)];
                if (targetCell.Element != null)
                {
                    // Start times are staggered 0.3 apart: with 3 moves the cells start at 0, 0.3
                    // and 0.6, and the old elements at 0.25, 0.55 and 0.85.
                    targetCell.Element.StartTime = 0.25f + (i * 0.3f);

                    var dir = dires[nextDir];
                    // Wraps back to 0 after the last direction, so starting at index 1 gives h, v,
                    // h.
                    nextDir = nextDir + 1 < count ? nextDir + 1 : 0;
                    _param = new Dictionary<string, object>
                    {
                        {"friendId", targetCell.Element.Id},
                        {"color", targetCell.Element.ColorName},
                        {"direction", dir},
                        {"create_direction", dir}
                    };
                }

                targetCell.ClearElement(null, true, string.Empty, true);
                targetCell.StartTime = i * 0.3f;
                
                var element = targetCell.SetElement(ElementTitle,
                    Map.Match3Repository.GetNode("elements/" + ElementTitle, '/'),
                    new RawNode(_param), Map, true);

                // Points come from the step entry, and the color from the first character of the
                // new element's friend id.
                var point = Map.ScoresHandler.GetPoints("step");
                element.AddScore(ActionType.Destroy, new ScoreRecord
                {
                    Type = "step",
                    CellId = element.Cell.Id,
                    Color = Map.ScoresHandler.GetColor(element.FriendId[0].ToString()),
                    Points = point,
                    Shift = element.Center
                });
                
                Map.AddScore(point);
                accessibleCells.Remove(targetCell);
            }

            Map.GameMatch3NoStep();
        }
    }
}
