/*
 * Handles the destruction of a burning effect. Any destroy raises EffectEvent.Destroy on this
 * effect. When an activator is given, the event carries _destroyAction, which the constructor sets
 * to Destroy; with no activator it carries ActionType.None. If the effect destroys itself, the
 * cell also gets a "pile_of_ashes" element, built from the map's Match3Repository node and created
 * after a 0.2 delay.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;
using Assets.game.match3.model.events;
using Facebook.Unity;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Эффект горения.
    /// Когда загорается (появляется) тайл, на нем действует механика эффекта горения
    /// </summary>
    public class BurnEffect : EffectBase
    {
        public BurnEffect(string id, RawNode param)
            : base(id, param)
        {
            _destroyAction = ActionType.Destroy;
        }

        public override void DoDestroy(EffectBase activator)
        {
            if (activator != null)
            {
                // The cell and map are read before the event is raised, so the ash element goes
                // into the cell the effect held when destruction began.
                var cell = SelfElement.Cell;
                var map = SelfElement.Map;

                Event.Call(EffectEvent.Destroy, this,
                    new DestroyEffectParams(_destroyAction));

                // Если сработал я сам - создать тлеющие угольки
                if (activator == this)
                {
                    // The node path uses '/' as its separator, and the final true is passed to
                    // SetElement together with the map.
                    var pileOfAshes = cell.SetElement("pile_of_ashes",
                        map.Match3Repository.GetNode("elements/pile_of_ashes", '/'),
                        null, map, true);
                    pileOfAshes.CreateDelay = 0.2f;
                }
            }
            else
            {
                Event.Call(EffectEvent.Destroy, this,
                    new DestroyEffectParams(ActionType.None));
            }
        }
    }
}
