/*
 * Kinds of match-3 game; PvEBattle is the zero, default value.
 */
namespace Assets.game.match3.model
{
    public enum GameTypes
    {
        PvEBattle,
        PvpBattle,
        ReplayBattle,
        Time,
        Boarding,
        DropDown,
        FindChest
    }
}
