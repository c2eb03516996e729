namespace Assets.game.match3.model.skinnerBox.chains
{
    /// <summary>
    /// The sixteen swap patterns that AvailableChains registers, one class each.
    /// </summary>
    public enum AvailableChainType
    {
        MidleHDown,
        MidleHUp,
        MidleVLeft,
        MidleVRight,
        UpTwoLeft,
        UpTwoRight,
        UpTwoDown,
        DownTwoLeft,
        DownTwoRight,
        DownTwoUp,
        LeftTwoDown,
        LeftTwoUp,
        LeftTwoRight,
        RightTwoDown,
        RightTwoUp,
        RightTwoLeft
    }
}
