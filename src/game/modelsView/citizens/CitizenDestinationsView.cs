/*
 * Reads citizen destination entries, each naming the buildings and places a citizen can go to.
 * CitizensView fills the collection from "destinations".
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.citizens
{
	public class CitizenDestinationView : ModelView
	{
		public string[] Buildings 	{ get; private set; }
		public string[] Places 	{ get; private set; }

		#region =========== Init ====================
        public CitizenDestinationView(RawNode node) : base(node)
		{
			// Kept as the arrays the node returns, not copied into lists.
			Buildings = node.GetStringArray("buildings");
			Places = node.GetStringArray("places");
		}
		#endregion
	}

	public class CitizenDestinationsView : ModelsViews<CitizenDestinationView>
	{
		#region =========== Init ====================
        public CitizenDestinationsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
