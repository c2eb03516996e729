/*
 * Typed collection of QuestView; all construction from the dictionary node is left to the
 * ModelsViews base.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.quests
{
    public class QuestsView : ModelsViews<QuestView>
    {
        public QuestsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
