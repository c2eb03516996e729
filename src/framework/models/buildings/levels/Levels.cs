/*
 * Keyed collection of building levels that creates each Level lazily through PublicFactory. It
 * passes along the description and init nodes, the shared LevelEvent and the user. The LevelEvent
 * given to the constructor is kept so callers can subscribe to level events for the whole
 * collection.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.buildings.levels;
using assets.framework.models.users;

namespace assets.framework.models.buildings.levels
{
    public class Levels : LazyModels<Level>
    {
	    public LevelEvent LevelEvent { get; private set; }

        #region Constructors

		public Levels(string key, RawNode descrNode, RawNode initNode, LevelEvent levelEvent, IUser user)
            : base(key, descrNode, initNode, levelEvent, user)
        {
            LevelEvent = levelEvent;
        }

        #endregion

        #region LazyModels methods implementation

        public override Level PublicFactory(string key, RawNode descrNode, RawNode initNode,
            IModelEvent modelEvent, IUser user)
        {
            // The event object is cast back to LevelEvent, so the collection must be built with
            // one.
            return new Level ( key, descrNode, initNode, ( LevelEvent ) modelEvent, user );
        }

        #endregion
    }
}
