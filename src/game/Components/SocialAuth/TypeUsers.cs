namespace Assets.game.Components.SocialAuth
{
    /// <summary>
    /// Which friends a friend list gives: app users (All, which callers also name App) or the others.
    /// </summary>
    public enum TypeUsers
    {
        All,
        App = All,
        NotApp
    }
}
