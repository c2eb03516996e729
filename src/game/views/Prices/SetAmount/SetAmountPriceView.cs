/*
 * Base holder for the icon names and resource of a set-amount price; subclass constructors fill
 * these fields.
 */
using assets.framework.models.resources.resources;

namespace Assets.game.views.Prices.SetAmount
{
  public class SetAmountPriceView
  {
    public string IconSmall { get; protected set; }

    public string IconMedium { get; protected set; }

    public string IconLarge { get; protected set; }

    public IResource Resource { get; protected set; }
  }
}
