/*
 * Defines the map config types. BuilderMapView nests the building and cell-decal collections along
 * with a cell size. ChestView, MapBuildingView and MapFlotsamView each tie a zone and action id to
 * a Requirement that FactoryManager builds for the given user. The plural classes are keyed
 * collections handed to the ModelsViews base, with the user passed through where the entries need
 * it.
 */
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.cells;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using assets.framework.core.factories;

namespace Assets.game.modelsView.map
{
	/// <summary>
	/// A buildable map: its buildings, cell decals and cell size.
	/// </summary>
	public class BuilderMapView : ModelView
	{
		public BuildingsView BuildingsView { get; private set; }
		public CellDecalsView CellDecalsView 	{ get; private set; }
		public int SizeCell 	{ get; private set; }

		#region =========== Init ====================
        public BuilderMapView(RawNode node) : base(node)
        {
            BuildingsView = new BuildingsView(node.GetNode("buildings", '/'));
			CellDecalsView = new CellDecalsView(node.GetNode("cell_decals", '/'));
			// Cell size defaults to 0 when "size_cell" is missing.
			SizeCell = node.GetInt("size_cell", 0);

			// Only the buildings collection is registered as a child, under the key "buildings";
			// cell decals are not.
			Children.Add("buildings", BuildingsView);
        }
		#endregion
	}

	public class BuilderMapsView : ModelsViews<BuilderMapView>
	{
		#region =========== Init ====================
        public BuilderMapsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}

	/// <summary>
	/// A chest placed on a map, with its zone, marker, action, prefab, optional arrow and unlock
	/// requirement.
	/// </summary>
	public class ChestView : ModelView
	{
		public string ZoneId		 { get; private set; }
		public string MarkerId	 { get; private set; }
		public string ActionId	 { get; private set; }
		public string PrefabName	 { get; private set; }
		public bool ShowArrow	 { get; private set; }
		public string ArrowPrefab	 { get; private set; }
		public string BoosterId	 { get; private set; }
		public IRequirement Requirement { get; private set; }

		#region =========== Init ====================
        public ChestView(RawNode node, IUser user) : base(node, user)
		{
			ZoneId		= node.GetString("zone_id", string.Empty);
			MarkerId	= node.GetString("marker_id", string.Empty);
			ActionId	= node.GetString("action_id", string.Empty);
			PrefabName	= node.GetString("prefab", string.Empty);
			ShowArrow	= node.GetBool("show_arrow", false);
			ArrowPrefab	= node.GetString("arrow_prefab", string.Empty);
			// Built from the "requirement" subtree for this user through the FactoryManager
			// singleton.
			Requirement	= FactoryManager.Instance.Build<Requirement>(node.GetNode("requirement", '/'), user);
		}
		#endregion
	}

	public class ChestsView : ModelsViews<ChestView>
	{
		#region =========== Init ====================
        public ChestsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
		#endregion
	}

	/// <summary>
	/// A map building shown in a zone, with an action id and an unlock requirement.
	/// </summary>
	public class MapBuildingView : ModelView
	{
		public string ActionId		 { get; private set; }
		public string ZoneId		 { get; private set; }
		public IRequirement Requirement { get; private set; }

		#region =========== Init ====================
        public MapBuildingView(RawNode node, IUser user) : base(node, user)
		{
			ActionId	= node.GetString("action_id", string.Empty);
			ZoneId		= node.GetString("zone_id", string.Empty);
			Requirement	= FactoryManager.Instance.Build<Requirement>(node.GetNode("requirement", '/'), user);
		}
		#endregion
	}

	public class MapBuildingsView : ModelsViews<MapBuildingView>
	{
		#region =========== Init ====================
        public MapBuildingsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
		#endregion
	}

	/// <summary>
	/// A flotsam item on the map, with a zone, an action, an after-battle id, a prefab, a position
	/// and a requirement.
	/// </summary>
	public class MapFlotsamView : ModelView
	{
		public string ActionId		 { get; private set; }
		public string ZoneId		 { get; private set; }
		public string AfterBattleId		 { get; private set; }
		public string Prefab		 { get; private set; }
		public float[] Position		 { get; private set; }
		public IRequirement Requirement { get; private set; }

		#region =========== Init ====================
        public MapFlotsamView(RawNode node, IUser user) : base(node, user)
		{
			ActionId	= node.GetString("action_id", string.Empty);
			ZoneId		= node.GetString("zone_id", string.Empty);
			AfterBattleId		= node.GetString("after_battle_id", string.Empty);
			Prefab		= node.GetString("prefab", string.Empty);
			// Kept as the float array the node returns, with no length check or default.
			Position	= node.GetFloatArray("position");
			Requirement	= FactoryManager.Instance.Build<Requirement>(node.GetNode("requirement", '/'), user);
		}
		#endregion
	}

	/// <summary>
	/// The user is passed to the base so each flotsam can build its requirement.
	/// </summary>
	public class MapFlotsamsView : ModelsViews<MapFlotsamView>
	{
		#region =========== Init ====================
        public MapFlotsamsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
		{
		}
		#endregion
	}
}
