/*
 * Holds the special stats shown for a building level. Each LevelStatView reads an icon, type and
 * description, defaulting to empty strings. LevelStatsView is the keyed collection that LevelView
 * fills from "special_stats".
 */
using UnityEngine;
using System;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.buildings.levels
{
	public class LevelStatView : ModelView
	{
		public string Icon			 { get; private set; }
		public string Type			 { get; private set; }
        public string Description	 { get; private set; }

		#region =========== Init ====================
        public LevelStatView(RawNode node) : base(node)
		{
			Icon			= node.GetString("icon", string.Empty);
			Type			= node.GetString("type", string.Empty);
			Description		= node.GetString("description", string.Empty);
		}

		#endregion
	}

	/// <summary>
	/// Adds no members of its own; the ModelsViews base fills the entries.
	/// </summary>
	public class LevelStatsView : ModelsViews<LevelStatView>
	{
		#region =========== Init ====================
        public LevelStatsView(RawNode node) : base(node)
		{
		}
		#endregion
	}
}
