/*
 * Holds one mini tutorial's settings, read from the node with string values empty by default: the
 * conversation id, the scenario step, the linked and unmark button names, and the action names
 * that start and finish it. MiniTutorialManager treats an empty TalkDialog as no conversation, and
 * an empty start or finish condition as met at once. InstantStart, false by default, skips the
 * wait for open dialogs before the tutorial begins.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
    public class MiniTutorialView : ModelView
    {
        public string TalkDialog { get; private set; }
        public string ScenarioStep { get; private set; }
        public string LinkedButton { get; private set; }
        public string UnmarkButton { get; private set; }
        public string StartedCondition { get; private set; }
        public string FinishedCondition { get; private set; }
        public bool InstantStart { get; private set; }

        public MiniTutorialView(RawNode node) : base(node)
        {
            TalkDialog = node.GetString("talk_dialog", string.Empty);
            ScenarioStep = node.GetString("ui_scenario_step", string.Empty);
            LinkedButton = node.GetString("linked_button", string.Empty);
            UnmarkButton = node.GetString("unmark_button", string.Empty);
            StartedCondition = node.GetString("started_condition", string.Empty);
            FinishedCondition = node.GetString("finished_condition", string.Empty);
            InstantStart = node.GetBool("instant_start", false);
        }
    }
}
