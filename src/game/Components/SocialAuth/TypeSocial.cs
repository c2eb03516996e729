/*
 * Enumerates the social backends; Local is the default value zero.
 */
namespace Assets.game.Components.SocialAuth
{
    public enum TypeSocial
    {
        Local,
        Facebook,
        Vk,
        GameCenter,
        GPGS
    }
}
