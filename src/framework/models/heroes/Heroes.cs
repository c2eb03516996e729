/*
 * Holds the user's heroes, keyed by id, and builds each one through PublicFactory with the shared
 * event. The event passed in must be a HeroEvent, because the factory casts it and an invalid cast
 * throws.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.heroes
{
    public class Heroes : LazyModels<Hero>
    {
        public Heroes(string key, RawNode descrNode, RawNode initNode, HeroEvent modelEvent, IUser user)
            : base(key, descrNode, initNode, modelEvent, user)
        {
            HeroEvent = modelEvent;
        }

        public HeroEvent HeroEvent { get; private set; }

        #region Implementation of IFactoryModel

        public override Hero PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent,
                                           IUser user)
        {
            return new Hero(key, descrNode, initNode, (HeroEvent) modelEvent, user);
        }

        #endregion
    }
}
