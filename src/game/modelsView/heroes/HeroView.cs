/*
 * Describes heroes: name, info text, full icon, conversation id, order, unlock level and a bonus
 * flag. It nests a HeroLevelsView built from "levels". HeroesView is the keyed collection that
 * HeroRewardView reads by hero id.
 */
using UnityEngine;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.heroes
{
	public class HeroView : ModelView
	{
		public string Name		{ get; private set; }
		public string Info		{ get; private set; }
		public string IconFull	{ get; private set; }
		public string ConversationId { get; private set; }
		public int Order		{ get; private set; }
		public int OpensAtLevel		{ get; private set; }

		public HeroLevelsView Levels { get; private set; }

		public bool IsBonusHero	{ get; private set; }

		#region =========== Init ====================
        public HeroView(RawNode node) : base(node)
		{
			Name		= node.GetString("name" ,string.Empty);
			Info		= node.GetString("info" ,string.Empty);
			IconFull	= node.GetString("icon_full" ,string.Empty);			
			ConversationId = node.GetString("conversation_id", string.Empty);
			Order		 = node.GetInt("order", 0);
			// Levels are wrapped from the "levels" subtree even when the key is missing.
			Levels = new HeroLevelsView( node.GetNode("levels", '/') );
			// The config key is "bonus_hero".
			IsBonusHero = node.GetBool("bonus_hero", false);
			// Defaults to 0 when "opens_at_level" is missing.
			OpensAtLevel = node.GetInt("opens_at_level", 0);
		}
		#endregion
	}

	public class HeroesView : ModelsViews<HeroView>
	{
		#region =========== Init ====================
        public HeroesView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
