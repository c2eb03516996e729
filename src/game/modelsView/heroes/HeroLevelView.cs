/*
 * Reads per-level hero stats: a damage modifier, crit chance, crit damage and a view key.
 * HeroLevelsView collects them for HeroView's "levels" subtree.
 */
using UnityEngine;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.heroes
{
	public class HeroLevelView : ModelView
	{
		public int DamageModifer		{ get; private set; }
		public int CritChance		{ get; private set; }
		public int CritDamage		{ get; private set; }
		public string HeroView		{ get; private set; }
		
		#region =========== Init ====================
        public HeroLevelView(RawNode node) : base(node)
		{
			HeroView	 = node.GetString("hero_view" ,string.Empty);
			// The key is spelled "damage_modifer", and it defaults to 1, while the crit values
			// default to 0.
			DamageModifer	 = node.GetInt("damage_modifer", 1);
			CritChance	 = node.GetInt("crit_chance", 0);
			CritDamage	 = node.GetInt("crit_damage", 0);
		}
		#endregion
	}

	public class HeroLevelsView : ModelsViews<HeroLevelView>
	{
		#region =========== Init ====================
        public HeroLevelsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
