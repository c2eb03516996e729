/*
 * Grid cell backed by a lazily built CellModel created from the init node. It exposes whether the
 * cell is free and which decal it carries. Paint stores a decal id and raises the Painted event
 * with empty CellParams.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.framework.models.cells
{
	public class Cell : LazyModel<CellModel>
	{
		public readonly CellEvent CellEvent;
		
		#region Constructors

		public Cell ( string id, RawNode descrNode, RawNode initNode, CellEvent cellEvent, IUser user )
			: base ( id, descrNode, initNode, cellEvent, user )
		{
			this.CellEvent = cellEvent;
		}

		#endregion
		
		public bool Free ()
		{
			return Model.Free;
		}

		public void SetFree ( bool free )
		{
			Model.Free = free;
		}

		public void Paint ( string id )
		{
			Model.PaintId = id;
			
			// Raised after the id is stored, so listeners reading GetPaintId see the new decal.
			Event.Call ( this.CellEvent.Painted, this, new CellParams(), _user);
		}

		public string GetPaintId ()
		{
			return Model.PaintId;
		}

		protected override CellModel Factory ()
		{
			return new CellModel ( _initNode );
		}

		public override void Initialization ()
		{
		}
	}
}
