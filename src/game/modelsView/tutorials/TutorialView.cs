/*
 * Reads one tutorial from config. It takes the trigger collection, the replay_fence and replay_pvp
 * strings (empty when absent), and two child nodes that are stored raw instead of parsed.
 */
using System;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
	public class TutorialView : ModelView
	{
		/// <summary>
		/// This is a public field rather than a property, so any caller can replace it.
		/// </summary>
		public TutorialTriggersView TutorialTriggersView;

		public TutorialView(RawNode node) : base(node)
		{
			TutorialTriggersView = new TutorialTriggersView(node.GetNode("triggers", '/'));
			IncomingPvpRawNode = node.GetNode("incoming_pvp_item", '/');
			ReplayFence = node.GetString("replay_fence", String.Empty);
			ReplayPvp = node.GetString("replay_pvp", String.Empty);
			TutorialPlayer = node.GetNode("tutorial_player", '/');
		}

		public RawNode IncomingPvpRawNode;

		public String ReplayFence { get; private set; }
		public String ReplayPvp { get; private set; }
		public RawNode TutorialPlayer { get; private set; }
	}
}
