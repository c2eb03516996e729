/*
 * Typed collection of TriggerView, left to the ModelsViews base; QuestView builds one from its
 * "triggers" node.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.quests.triggers
{
    public class TriggersView : ModelsViews<TriggerView>
    {
        public TriggersView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
