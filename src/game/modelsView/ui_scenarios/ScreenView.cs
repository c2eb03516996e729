/*
 * Reads a screen's button, panel and widget names from three string arrays. Each array is copied
 * into its own new list, so callers receive lists they can modify.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScreenView : ModelView
	{
		public ScreenView (RawNode node) : base(node)
		{
			Buttons = new List<String>(node.GetStringArray("buttons"));
			Panels = new List<String>(node.GetStringArray("panels"));
			Widgets = new List<String>(node.GetStringArray("widgets"));
		}

		public List<String> Buttons { get; private set; }
		public List<String> Panels { get; private set; }
		public List<String> Widgets { get; private set; }
	}
}
