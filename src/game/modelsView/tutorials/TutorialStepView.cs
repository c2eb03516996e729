/*
 * Reads one tutorial step from a raw config node into properties. Missing string keys become empty
 * strings, and a missing skipped flag becomes false.
 */
using System;
using assets.framework.core.repositories;
using fastJSON;

namespace Assets.game.modelsView.tutorials
{
	public class TutorialStepView : ModelView
	{
		public TutorialStepView(RawNode node) : base (node)
		{
			Action = node.GetString("action", String.Empty);
			Condition = node.GetString("condition", String.Empty);
			ConditionOnSkip = node.GetString("condition_on_skip", String.Empty);
			Skipped = node.GetBool("skipped", false);
			TutorialVisualActionId = node.GetString("tutorial_visual_action_id", String.Empty);
		}

		public String Action { get; private set; }
		/// <summary>
		/// Unlike the other properties, both condition strings can be reassigned after loading.
		/// </summary>
		public String Condition { get; set; }
		public String ConditionOnSkip { get; set; }
		public Boolean Skipped { get; private set; }
		public String TutorialVisualActionId { get; private set; }
	}
}
