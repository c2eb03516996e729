/*
 * Builds one quest's display data from a RawNode. Name, description, picture and icon default to
 * empty strings, and Order defaults to 0. The nested "triggers" node becomes a TriggersView
 * collection. ShowVisualProgressInTutorial defaults to true, so only an explicit false in the data
 * turns it off.
 */
using Assets.game.modelsView.quests.triggers;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.quests
{
    public class QuestView : ModelView
    {
        public string Name { get; private set; }
        public int Order { get; private set; }
        public string Description { get; private set; }
        public string CompletePicture { get; private set; }
        public string Icon { get; private set; }
        public bool ShowVisualProgressInTutorial { get; private set; }
        public TriggersView TriggersView { get; private set; }

        public QuestView(RawNode node) : base(node)
        {
            Name = node.GetString("name", string.Empty);
            Order = node.GetInt("order", 0);
            Description = node.GetString("description", string.Empty);
            CompletePicture = node.GetString("complete_picture", string.Empty);
            Icon = node.GetString("icon", string.Empty);
            TriggersView = new TriggersView(node.GetNode("triggers", '/'));
            ShowVisualProgressInTutorial = node.GetBool("show_visual_progress_in_tutorial", true);
        }
    }
}
