/*
 * Reads a phrase's localization key and resolves it to text once, in the constructor, so Phrase
 * stays fixed after that.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.phrases
{
    public class PhraseView : ModelView
    {
        public PhraseView(RawNode node) : base(node)
        {
            LocalizationName = node.GetString("localization");
            Phrase = Localization.Get(LocalizationName);
        }

        public string LocalizationName { get; private set; }

        public string Phrase { get; private set; }
    }
}
