/*
 * A keyed collection of AudioView entries built from a dictionary node.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.content {
    public class AudiosView : ModelsViews<AudioView> {
        public AudiosView(RawNode dictionaryRawNode) : base(dictionaryRawNode) { }
    }
}
