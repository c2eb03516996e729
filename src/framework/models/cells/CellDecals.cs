/*
 * Keyed collection of cell decals that creates each CellDecal on demand through PublicFactory. It
 * keeps the shared CellDecalEvent so listeners can subscribe once for every decal.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.cells
{
    public class CellDecals : LazyModels<CellDecal>
    {
        #region Constructors

		public CellDecals(string key, RawNode descrNode, RawNode initNode, CellDecalEvent modelEvent, IUser user)
            : base(key, descrNode, initNode, modelEvent, user)
		{
			this.CellDecalEvent = modelEvent;
        }

	    public CellDecalEvent CellDecalEvent { get; private set; }

        #endregion

        #region LazyModels methods implementation

        public override CellDecal PublicFactory(string key, RawNode descrNode, RawNode initNode,
			IModelEvent modelEvent, IUser user)
        {
			// The event is cast back to CellDecalEvent, so the collection must be built with one.
			return new CellDecal ( key, descrNode, initNode, (CellDecalEvent) modelEvent, user );
        }
        #endregion
    }
}
