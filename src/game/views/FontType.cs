/*
 * The two fonts a view can use: Totemrush, which is the default, or Srn.
 */
namespace Assets.game.views
{
    public enum FontType
    {
        Totemrush,
        Srn
    }
}
