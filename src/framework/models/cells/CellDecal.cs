/*
 * A buyable cell decoration. Initialization builds its Price and Requirement from the description.
 * Buy checks the requirement, pays the price, paints the given cell with this decal's Id and
 * raises Bought with CellDecalParams. Initialization must run before Buy, since both properties
 * are null until then.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.quests;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.framework.models.cells
{
    public class CellDecal : LazyModel
    {
	    public readonly CellDecalEvent CellDecalEvent;

        public CellDecal(string id, RawNode descrNode, RawNode initNode, CellDecalEvent modelEvent, IUser user)
			: base( id, descrNode, initNode, modelEvent, user)
        {
	        this.CellDecalEvent = modelEvent;
        }

		public IRequirement Requirement { get; private set; }
		public IPrice Price { get; private set; }
		
		public void Buy ( Cell cell )
		{
			// An unmet requirement ends the purchase silently: nothing is paid or painted and no
			// event is raised.
			if ( !Requirement.Check () )
			{
				return;
			}

			Price.Pay();
			cell.Paint ( Id );

			Event.Call ( this.CellDecalEvent.Bought, this , new CellDecalParams ( this ), _user);
		}
		
		public override void Initialization()
		{
			Price = FactoryManager.Instance.Build<Price> ( _descrNode.GetNode ( "price", '/' ), _user);
			Requirement = FactoryManager.Instance.Build<Requirement>( _descrNode.GetNode( "requirement", '/'), _user);
		}
    }
}
