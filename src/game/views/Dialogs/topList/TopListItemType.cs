/*
 * Says whether a top-list entry is PvE or PvP; Pve is the default.
 */
namespace Assets.game.views.Dialogs.topList
{
    public enum TopListItemType
    {
        Pve,
        Pvp
    }
}
