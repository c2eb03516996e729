/*
 * Holds one hero's levels, keyed by level id string, and creates each HeroLevel through
 * PublicFactory. Hero builds this collection with an empty init node, so only description data
 * shapes the levels.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.heroes.levels
{
    public class HeroLevels : LazyModels<HeroLevel>
    {
        public HeroLevels(string key, RawNode descrNode, RawNode initNode, HeroLevelEvent modelEvent, IUser user)
            : base(key, descrNode, initNode, modelEvent, user)
        {
            HeroLevelEvent = modelEvent;
        }

        public HeroLevelEvent HeroLevelEvent { get; private set; }

        #region Implementation of IFactoryModel

        public override HeroLevel PublicFactory(string key, RawNode descrNode, RawNode initNode,
                                                IModelEvent modelEvent, IUser user)
        {
            // The cast requires the collection's event to be a HeroLevelEvent.
            return new HeroLevel(key, descrNode, initNode, (HeroLevelEvent) modelEvent, user);
        }

        #endregion
    }
}
