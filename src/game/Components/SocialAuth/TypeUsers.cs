namespace Assets.game.Components.SocialAuth
{
    /// <summary>
    /// Which friends a friend list gives: app users, the others, or all.
    /// </summary>
    public enum TypeUsers
    {
        All,
        App,
        NotApp
    }
}
