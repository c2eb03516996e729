namespace Assets.game.match3.model.elements.behaviours.other
{
    /// <summary>
    /// A neighbour of a cell, as an index into Match3Cell.FieldLinks (the same order as
    /// LinkDirection).
    /// </summary>
    public enum WindowsType
    {
        LeftUp = 0,
        Up = 1,
        RightUp = 2,
        Left = 3,
        Right = 4,
        LeftDown = 5,
        Down = 6,
        RightDown = 7
    }
}
