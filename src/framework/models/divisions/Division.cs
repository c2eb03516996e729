/*
 * One division read from its description: limit, size and max_players default to 0 when absent. It
 * is built with an empty init node, so it carries no per-user state.
 */
using UnityEngine;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.divisions
{
	public class Division : LazyModel
	{
		public DivisionEvent DivisionEvent;

		public Division ( string id, RawNode descrNode, DivisionEvent divisionEvent, IUser user )
			: base ( id , descrNode, new RawNode (), divisionEvent, user)
		{
			this.DivisionEvent = divisionEvent;
			
			Limit = descrNode.GetInt ( "limit", 0 );
			Size = descrNode.GetInt ( "size", 0 );
			MaxPlayers = descrNode.GetInt ( "max_players", 0 );
		}

		public int Limit { get; private set; }
		public int Size { get; private set; }
		public int MaxPlayers { get; private set; }

		public override void Initialization ()
		{
		}
	}
}
