/*
 * Describes content assets: prefab, path, sprite, atlas, clip, texture and the like, a list of
 * resources, a size and a pivot. Missing strings default to empty. Size and pivot fall back to
 * fixed values either as a whole or one axis at a time. ContentsView is the keyed collection of
 * these.
 */
using System.Collections.Generic;
using UnityEngine;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.content
{
	public class ContentView : ModelView
	{
		public string Prefab	{ get; private set; }
		public string Path		{ get; private set; }
		public string Source    { get; private set; }
		public string Sprite    { get; private set; }
		public string Atlas		{ get; private set; }
		public string Clip		{ get; private set; }
		public string Trigger	{ get; private set; }
		public string Texture	{ get; private set; }
		public string Extension	{ get; private set; }
		/// <summary>
		/// Public mutable fields rather than read-only properties, so callers can change them after
		/// construction.
		/// </summary>
		public Vector2 Size, Pivot;
		public List<string> Resources	{ get; private set; }
		public bool CanBatch	{ get; private set; }

		#region =========== Init ====================

        public ContentView(RawNode node) : base(node)
		{
			Prefab	      = node.GetString("prefab", string.Empty);
			Path	      = node.GetString("path", string.Empty);
			Source        = node.GetString("source", string.Empty);
			Sprite        = node.GetString("sprite", string.Empty);
			Atlas	      = node.GetString("atlas", string.Empty);
			Clip		  = node.GetString("clip", string.Empty);
			Trigger		  = node.GetString("trigger", string.Empty);
			Texture		  = node.GetString("texture", string.Empty);
			Extension	  = node.GetString("extension", string.Empty);
			Resources	  = new List<string>(node.GetStringArray("resources"));
			var sizeNode = node.GetNode("size", '/');
			// With no "size" node the size is 150x150. A node lacking one key defaults only that
			// axis, e.g. {"width": 200} gives (200, 150).
			if (sizeNode != RawNode.emptyNode)
			{
				Size 	  = new Vector2(sizeNode.GetInt("width", 150), sizeNode.GetInt("height", 150));
			}
			else
			{
				Size 	  = new Vector2(150,150);
			}
			var pivotNode = node.GetNode("pivot", '/');
			// Pivot reads the same "width"/"height" keys, defaulting to 75 per axis, or (75, 75)
			// when "pivot" is absent.
			if (pivotNode != RawNode.emptyNode)
			{
				Pivot 	  = new Vector2(pivotNode.GetInt("width", 75), pivotNode.GetInt("height", 75));
			}
			else
			{
				Pivot 	  = new Vector2(75,75);
			}
			CanBatch	  = node.GetBool("can_batch", false);
		}
		#endregion
	}

	public class ContentsView : ModelsViews<ContentView>
	{
		#region =========== Init ====================
        public ContentsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
