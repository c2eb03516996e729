/*
 * Groups character config. It wraps the "battle_characters" subtree in a BattleCharactersView and
 * copies the PvE victory character ids into a list.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using System.Linq;

namespace Assets.game.modelsView.characters
{
	public class CharactersView : ModelView
	{
		public CharactersView( RawNode node ): base(node)
		{
			BattleCharacters = new BattleCharactersView( node.GetNode( "battle_characters", '/' ) );
			// ToList makes a separate list, so edits to it do not reach the node's array.
			PveVictoryCharacters = node.GetStringArray("pve_victory_characters").ToList();
		}

		public BattleCharactersView BattleCharacters { get; private set;}
		public List<string> PveVictoryCharacters { get; private set;}
	}
}
