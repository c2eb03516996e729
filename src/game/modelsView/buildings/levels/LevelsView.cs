/*
 * Describes building levels. Each LevelView holds an icon, content key and offsets, plus its
 * match-3 element node and a LevelStatsView of special stats. LevelsView is the collection that
 * BuildingView fills from its "levels" subtree. GetViewCell uses OffsetCenter to pick one of a
 * building's occupied cells.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.buildings.levels
{
	public class LevelView : ModelView
	{
		public string Icon	{ get; private set; }
		public string Content	{ get; private set; }
		/// <summary>
		/// Kept exactly as returned by the node, with no default applied.
		/// </summary>
		public int[] InfoViewOffset{ get; private set; }
		public RawNode Match3 { get; private set; }
		public LevelStatsView LevelStatsView;
		/// <summary>
		/// Unlike the other properties, it has a public setter, so callers can replace it after
		/// construction.
		/// </summary>
		public int[] OffsetCenter{ get; set; }
		public string Match3Element{ get; private set; }
		public string Match3ElementTrigger { get; private set; }
		#region =========== Init ====================

        public LevelView(RawNode node) : base(node)
		{
			Icon			= node.GetString("icon", string.Empty);
			Content	= node.GetString("content", string.Empty);
			InfoViewOffset	= node.GetIntArray("info_view_offset");
			OffsetCenter	= node.GetIntArray("offset_center");
			// Missing or empty "offset_center" becomes [0, 0], so GetViewCell can always index
			// elements 0 and 1.
			if (OffsetCenter.Length == 0)
			{
				OffsetCenter = new int[2];
			}
			// The match-3 node is read unconditionally, and the element and trigger strings come
			// from inside it.
			Match3 = node.GetNode("match3_element", '/');
			Match3Element = Match3.GetString("element", string.Empty);
			Match3ElementTrigger = Match3.GetString("trigger", string.Empty);
			LevelStatsView	= new LevelStatsView(node.GetNode("special_stats", '/'));
		}


		/// <summary>
		/// Sorts the cells ascending and treats them as a grid with size[1] cells per row,
		/// returning the cell at offsetX * size[1] + offsetY. For example, size [2,3] and offset
		/// [1,2] give index 1*3+2 = 5, the sixth-smallest cell. size needs two entries, and cells
		/// needs more than that index.
		/// </summary>
		public int GetViewCell(IList<int> size, IList<int> cells)
		{
			// Sorting a copy leaves the caller's list untouched.
			List<int> sortedCells = cells.ToList();
			sortedCells.Sort();
			Vector2 sizeV = new Vector2(size[0], size[1]);
			Vector2 offsetCenter = new Vector2(OffsetCenter[0], OffsetCenter[1]);
			int viewCellIndex = (int)(offsetCenter.x * sizeV.y + offsetCenter.y);
			return sortedCells[viewCellIndex];
		}
		#endregion
	}

	public class LevelsView : ModelsViews<LevelView>
	{
		#region =========== Init ====================
        public LevelsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
