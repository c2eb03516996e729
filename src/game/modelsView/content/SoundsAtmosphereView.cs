/*
 * A keyed collection of SoundAtmosphereView entries built from a dictionary node.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.content {
    public class SoundsAtmosphereView : ModelsViews<SoundAtmosphereView> {
        public SoundsAtmosphereView(RawNode dictionaryRawNode) : base(dictionaryRawNode) { }
    }
}
