/*
 * Reads citizen skins, each naming a body sprite and a head sprite. CitizensView fills the
 * collection from "skins".
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.citizens
{
	public class CitizenSkinView : ModelView
	{
		public string BodySprite 	{ get; private set; }
		public string HeadSprite	{ get; private set; }

		#region =========== Init ====================
        public CitizenSkinView(RawNode node) : base(node)
		{
			// Config keys are "body" and "head"; both default to empty strings.
			BodySprite = node.GetString("body", string.Empty);
			HeadSprite = node.GetString("head", string.Empty);
		}
		#endregion
	}

	public class CitizenSkinsView : ModelsViews<CitizenSkinView>
	{
		#region =========== Init ====================
        public CitizenSkinsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
