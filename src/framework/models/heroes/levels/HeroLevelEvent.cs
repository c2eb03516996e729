/*
 * An event type with no categories, used to type the events of hero levels.
 */
using assets.framework.core.events;

namespace Assets.framework.models.heroes.levels
{
    public class HeroLevelEvent : IModelEvent
    {
    }
}
