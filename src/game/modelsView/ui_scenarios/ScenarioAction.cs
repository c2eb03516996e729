/*
 * Turns an action node into a list of steps, with one string-keyed dictionary for each child node.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScenarioAction : ModelView
	{
		public ScenarioAction(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{
			Steps = new List<Dictionary<String, String>>();

			foreach (KeyValuePair<String, RawNode> entry in dictionaryRawNode)
			{
				Dictionary<String, String> step = new Dictionary<String, String>();

				foreach (KeyValuePair<String, Object> entryStep in entry.Value.Dictionary)
				{
					// The as cast stores null for any non-string value, such as a number or a
					// nested object, instead of throwing.
					step[entryStep.Key] = entryStep.Value as String;
				}

				Steps.Add(step);
			}
		}

		public List<Dictionary<String, String>> Steps { get; private set; }
	}
}
