/*
 * A lazily built collection of Random sources keyed by id.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
namespace assets.framework.models.randoms
{
    public class Randoms : LazyModels<Random>
    {
        public Randoms(string key, RawNode descrNode, RawNode initNode, RandomEvent modelEvent, IUser user) : base(key, descrNode, initNode, modelEvent, user)
        {
        }

        public override Random PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
        {
            // The event passed in must be a RandomEvent, or the cast throws.
            return new Random(key, descrNode, initNode, (RandomEvent)modelEvent, user);
        }
    }
}
