/*
 * Builds read-only building definitions from a config RawNode. BuildingView copies each key into a
 * typed property, using empty strings, zeros, false or empty lists as the defaults. It nests a
 * LevelsView for the "levels" subtree and registers that subtree in the inherited Children map.
 * BuildingsView is the keyed collection of these definitions. The only mutable state after
 * construction is AdditionalOrder, which feeds GetOrder.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.game.modelsView.buildings.levels;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.buildings 
{
	/// <summary>
	/// One building definition; all properties except AdditionalOrder are set once in the
	/// constructor.
	/// </summary>
	public class BuildingView : ModelView
	{
		public string Category	{ get; private set; }
		public string Storage	{ get; private set; }
		public string InventoryCategory { get; private set; }
		public string Name 		{ get; private set; }
        public string Description { get; private set; }
		public string ShopDescription { get; private set; }
		public string ConstructionPrefab{ get; private set; }
		public string Highlighter { get; private set; }
		public string InfoBackgroundPrefab { get; private set; }
		public string InfoUnlocksBackgroundPrefab { get; private set; }
		public int ConstructionPrefabOffsetX{ get; private set; }
		public int ConstructionPrefabOffsetY{ get; private set; }
		public RawNode Match3Task { get; private set; }

		public int Order { get; private set; }
		/// <summary>
		/// Not read from the node, so it starts at 0 until ChangeSortingOrder is called.
		/// </summary>
		public int AdditionalOrder { get; private set; }
		public bool ForShop	{ get; private set; }

		public string IllusionFor 				{ get; private set; }
		public string BuildType 				{ get; private set; }
		public bool MainInRoad					{ get; private set; }
		public bool OtherInRoad					{ get; private set; }
		public List<int> RoadExcludeCells		{ get; private set; }
		public List<string> DamagePrefabs 		{ get; private set; }
		public List<string> FullnessEffectPrefabs 		{ get; private set; }
		public List<string> DropSoundFX 	{ get; private set; }
		public List<string> PickSoundFx	 	{ get; private set; }
		public List<string> SelectedSoundFX { get; private set; }
		public List<string> RemoveSoundFX 	{ get; private set; }
		public string UniqueSoundFX 		{ get; private set; }
		public string CollectSoundFX 		{ get; private set; }
		public string UnlockedPostAttachment { get; private set; }

		public LevelsView LevelsView { get; private set; }

		public string LockedIcon			{ get; private set; }

		#region =========== Init ====================
        /// <summary>
        /// Each list property is a new List built from the node's array, so changing the list does
        /// not touch the node's data.
        /// </summary>
        public BuildingView(RawNode node) : base (node)
		{
			Category = node.GetString("category", "");
			Storage  = node.GetString("storage", "");
			InventoryCategory = node.GetString("inventory_category", "");
			Name     = node.GetString("name", "");
			Description = node.GetString("description", "");
			ShopDescription = node.GetString("shop_description", "");
			ConstructionPrefab = node.GetString("construction_prefab", "");
			Highlighter = node.GetString("highlighter", "");
			InfoBackgroundPrefab = node.GetString("info_background_prefab", "");
			InfoUnlocksBackgroundPrefab = node.GetString("info_unlocks_background_prefab", "");
			ConstructionPrefabOffsetX = node.GetInt("construction_prefab_offset_x", 0);
			ConstructionPrefabOffsetY = node.GetInt("construction_prefab_offset_y", 0);
			Order = node.GetInt("order", 0);
			ForShop  = node.GetBool("for_shop", false);
			IllusionFor  = node.GetString("illusion_for", "");
			BuildType    = node.GetString("build_type", string.Empty);
			DropSoundFX  = new List<string>(node.GetStringArray("drop_sound_fx"));
			PickSoundFx	 = new List<string>(node.GetStringArray("pick_sound_fx"));
			SelectedSoundFX = new List<string>(node.GetStringArray("selected_sound_fx"));
			RemoveSoundFX = new List<string>(node.GetStringArray("remove_sound_fx"));
			UniqueSoundFX = node.GetString("unique_sound_fx", string.Empty);
			CollectSoundFX = node.GetString("collect_sound_fx", string.Empty);
			DamagePrefabs = new List<string>(node.GetStringArray("damage_prefabs"));
			RoadExcludeCells = new List<int>(node.GetIntArray("road_exclude_cells"));
			FullnessEffectPrefabs = new List<string>( node.GetStringArray( "fullness_effect_prefabs" ) );
			

			// Levels are always wrapped, even when the node has no "levels" key, so LevelsView is
			// never left unassigned by this constructor.
			LevelsView = new LevelsView(node.GetNode("levels", '/'));
			// Unlike the levels subtree, the match-3 task is null when its key is absent, so
			// readers must null-check Match3Task.
			Match3Task = !node.CheckKey("match3_task") ? null : node.GetNode("match3_task", '/');
			LockedIcon = node.GetString("locked_icon", string.Empty);

			MainInRoad					= node.GetBool("main_in_road", false);
			OtherInRoad					= node.GetBool("other_in_road", false);
			UnlockedPostAttachment 		= node.GetString("unlocked_post_attachment", string.Empty);

            // Publishes the levels collection under the child key "levels" in the base class's
            // Children.
            Children.Add("levels", LevelsView);
		}

		#endregion
		/// <summary>
		/// Replaces the previous offset rather than adding to it; calling with 3 and then 5 leaves
		/// 5.
		/// </summary>
		public void ChangeSortingOrder(int order)
		{
			AdditionalOrder = order;
		}
		/// <summary>
		/// Effective sort order is the configured base plus the runtime offset, e.g. Order 10 after
		/// ChangeSortingOrder(3) gives 13.
		/// </summary>
		public int GetOrder()
		{
			return Order + AdditionalOrder;
		}
	}

	/// <summary>
	/// Keyed collection of building definitions; the ModelsViews base builds the entries.
	/// </summary>
	public class BuildingsView : ModelsViews<BuildingView>
    {
        #region =========== Init ====================
        public BuildingsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
        #endregion

    }
}
