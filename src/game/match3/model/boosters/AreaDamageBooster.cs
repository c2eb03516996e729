/*
 * Collects a rectangle of cells around a chosen cell for the damage booster base. Its size comes
 * from the width and height settings, 3 each by default, and it is clipped to the board edges.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    public class AreaDamageBooster : DamageBooster
    {
        public AreaDamageBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            Height = descrNode.GetInt("height", 3);
            Width = descrNode.GetInt("width", 3);
        }

        public int Height { get; protected set; }
        public int Width { get; protected set; }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            var mainCell = Map[cellId];

            var targetCells = new List<Match3Cell>();

            var offsetPair = 0f;
            var offsetOdd = 0f;
            if (Height%2 == 0)
            {
                offsetPair = 0.5f;
            }
            if (Width % 2 == 0)
            {
                offsetOdd = 0.5f;
            }
            // Rows span Width cells and columns span Height cells. An even size shifts the window
            // by half, so the extra row falls after the center: Width 2 at row 4 gives (int)(4 -
            // 0.5 + 0.5) = 4 to (int)(4 + 0.5 + 0.5) = 5, and Width 3 at row 4 gives rows 3 to 5.
            for (var row = (int)(mainCell.Row - (Width - 1) / 2f + offsetOdd); row <= (int)(mainCell.Row + (Width - 1) / 2f + offsetOdd); row++)
            {
                for (var col = (int)(mainCell.Col - (Height - 1) / 2f + offsetPair); col <= (int)(mainCell.Col + (Height - 1) / 2f + offsetPair); col++)
                {
                    // Positions off the board are skipped, so a cell on an edge gets a smaller
                    // area.
                    if (row >= Match3Map.Height || col >= Match3Map.Width || row < 0 || col < 0)
                    {
                        continue;
                    }
                    targetCells.Add(Map[Map.KeysMassive[row, col]]);
                }
            }
            return targetCells;
        }
    }
}
