/*
 * Enumerates three channels, Center, Left and Right; Center is the default value.
 */
namespace Assets.game.Components
{
    public enum ChannelType
    {
        Center,
        Left,
        Right
    }
}
