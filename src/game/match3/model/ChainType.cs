/*
 * Enumerates match-3 chain kinds: Three, Four, Five and Cross.
 */
namespace Assets.game.match3.model
{
    public enum ChainType
    {
        Three,
        Four,
        Five,
        Cross
    }
}
