/*
 * Reads cell decal definitions. Each decal maps a "name" and a "sprite" key to strings, and
 * CellDecalsView collects them for BuilderMapView's "cell_decals" subtree.
 */
using UnityEngine;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.cells 
{
	public class CellDecalView : ModelView
	{
		public string DecalName { get; private set; }
		public string DecalSprite { get; private set; }

		#region =========== Init ====================
        public CellDecalView(RawNode node) : base(node)
		{
			// Both values default to empty strings when their keys are missing.
			DecalName = node.GetString("name", "");
			DecalSprite = node.GetString("sprite", "");
		}
		#endregion
	}

	public class CellDecalsView : ModelsViews<CellDecalView>
	{
		#region =========== Init ====================
        public CellDecalsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
