/*
 * A keyed collection of BackgroundView entries, which come from the backgrounds namespace, built
 * from a dictionary node.
 */
using Assets.game.modelsView.backgrounds;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.content {
    public class BackgroundsView : ModelsViews<BackgroundView> {
        public BackgroundsView(RawNode dictionaryRawNode) : base(dictionaryRawNode) { }
    }
}
