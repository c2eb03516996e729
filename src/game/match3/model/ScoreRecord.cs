/*
 * Holds one score entry: its type, points, an RGB color defaulting to white, a cell id and a
 * shift.
 */
namespace Assets.game.match3.model
{
    public class ScoreRecord
    {
        public string Type = string.Empty;
        public int Points;
        public int[] Color = { 255, 255, 255 };
        public int CellId;
        public float[] Shift;

        public ScoreRecord()
        {
        }
    }
}
