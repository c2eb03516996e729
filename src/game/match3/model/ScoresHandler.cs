/*
 * Reads point values and RGB colors by key from the points and colors subnodes of a scores node. A
 * missing point key gives 0, and an empty color array gives white {255, 255, 255}.
 */
using assets.framework.core.repositories;

namespace Assets.game.match3.model
{
    public class ScoresHandler
    {
        private readonly RawNode _points;
        private readonly RawNode _colors;

        public ScoresHandler(RawNode scoresNode)
        {
            _points = scoresNode.GetNode("points", '/');
            _colors = scoresNode.GetNode("colors", '/');
        }

        public int GetPoints(string key)
        {
            return _points.GetInt(key, 0);
        }

        public int[] GetColor(string key)
        {
            var result = _colors.GetIntArray(key);

            if (result.Length == 0)
            {
                result = new[] { 255, 255, 255 };
            }

            return result;
        }
    }
}
