/*
 * Typed collection of phrase entries, built from a config node by the shared base class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.phrases
{
    public class PhrasesView : ModelsViews<PhraseView>
    {
        public PhrasesView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
