/*
 * Keyed collection of cells that builds each Cell lazily through PublicFactory. Each cell gets the
 * shared CellEvent, so Painted events from every cell use one event object.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.cells
{
    public class Cells : LazyModels<Cell>
    {
        #region Constructors

		public Cells ( string key, RawNode descrNode, RawNode initNode, CellEvent modelEvent, IUser user )
			: base ( key, descrNode, initNode, modelEvent, user )
		{
			this.CellEvent = modelEvent;
        }

	    public CellEvent CellEvent { get; private set; }

        #endregion

        #region LazyModels methods implementation

        public override Cell PublicFactory(string key, RawNode descrNode, RawNode initNode,
			IModelEvent modelEvent, IUser user)
        {
			// The cast requires the collection's event to be a CellEvent.
			return new Cell ( key, descrNode, initNode, (CellEvent) modelEvent, user );
        }

        #endregion
    }
}
