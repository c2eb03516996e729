/*
 * Reads battle character entries, each with a name and an avatar path defaulting to empty strings.
 * BattleCharactersView collects them for CharactersView's "battle_characters" subtree.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.characters
{
    public class BattleCharacterView : ModelView
	{
		public string Name		{ get; private set; }
		public string AvatarPath		{ get; private set; }

        public BattleCharacterView(RawNode node) : base(node)
		{
			Name   			= node.GetString("name", string.Empty);
			AvatarPath		= node.GetString("avatar_path", string.Empty);
		}
	}

	public class BattleCharactersView : ModelsViews<BattleCharacterView>
	{
        public BattleCharactersView(RawNode node) : base(node)
        {
        }
	}
}
