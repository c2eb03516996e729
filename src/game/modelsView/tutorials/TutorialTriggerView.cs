/*
 * Reads one tutorial trigger: its steps come from the "steps" child node, and its bundle names are
 * copied from the "bundles" string array into a new list.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
	public class TutorialTriggerView : ModelView
	{
		public TutorialTriggerView(RawNode node) : base(node)
		{
			TutorialStepsView = new TutorialStepsView(node.GetNode("steps", '/'));
			Bundles = new List<String>(node.GetStringArray("bundles"));
		}

		public TutorialStepsView TutorialStepsView { get; private set; }
		public List<String> Bundles { get; private set; }
	}
}
