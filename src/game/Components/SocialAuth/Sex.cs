namespace Assets.game.Components.SocialAuth
{
    /// <summary>
    /// A profile whose sex is not known (the default, 0) gets the male texts.
    /// </summary>
    public enum Sex
    {
        Female = 1
    }
}
