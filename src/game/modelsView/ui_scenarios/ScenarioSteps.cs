/*
 * Copies every key of a node's dictionary into a string-to-string map of steps.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.bundles;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScenarioSteps : ModelView
	{
		public ScenarioSteps(RawNode node) : base(node)
		{
			Steps = new Dictionary<String, String>();

			foreach (KeyValuePair<String, Object> entry in node.Dictionary)
			{
				// This is a direct cast, so a non-string value throws InvalidCastException instead
				// of becoming null.
				Steps[entry.Key] = (String)entry.Value;
			}
		}

		public Dictionary<String, String> Steps { get; private set; }
	}
}
