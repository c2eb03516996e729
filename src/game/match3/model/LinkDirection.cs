namespace Assets.game.match3.model
{
    /// <summary>
    /// A neighbour of a cell. The value is the index into the cell's link arrays, which run over
    /// the 3x3 neighbourhood row by row, skipping the centre.
    /// </summary>
    public enum LinkDirection
    {
        UpLeft = 0,
        Up = 1,
        UpRight = 2,
        Left = 3,
        Right = 4,
        DownLeft = 5,
        Down = 6,
        DownRight = 7
    }
}
