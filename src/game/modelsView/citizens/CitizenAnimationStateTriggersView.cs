/*
 * Reads animation-state trigger entries for citizens. Each entry lists the trigger states, a raw
 * dictionary of sound effects, and flags for random choice and single play. The collection is
 * filled by CitizensView from "animation_state_triggers".
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.citizens
{
	public class CitizenAnimationStateTriggerView : ModelView
	{
		public List<string> States 	{ get; private set; }
		public Dictionary<string, object> SoundsFx	{ get; private set; }
		public bool IsRandomSound { get; private set; }
		public bool PlayOnce { get; private set; }

		#region =========== Init ====================
        public CitizenAnimationStateTriggerView(RawNode node) : base(node)
		{
			// The config key is "triggers", but the values are stored as States.
			States = new List<string>(node.GetStringArray("triggers"));
			// Exposes the node's dictionary as is, so values stay untyped objects.
			SoundsFx = node.GetNode("sounds_fx", '/').Dictionary;
			// Defaults to true, unlike most flags here, so random choice applies unless the config
			// disables it.
			IsRandomSound = node.GetBool("random_sound", true);
			PlayOnce = node.GetBool("once_play", false);
		}
		#endregion
	}

	public class CitizenAnimationStateTriggersView : ModelsViews<CitizenAnimationStateTriggerView>
	{
		#region =========== Init ====================
        public CitizenAnimationStateTriggersView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
		#endregion
	}
}
