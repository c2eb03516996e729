/*
 * Typed collection of MiniTutorialView; MiniTutorialManager looks up entries by quest id.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
    public class MiniTutorialsView : ModelsViews<MiniTutorialView>
    {
        public MiniTutorialsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
