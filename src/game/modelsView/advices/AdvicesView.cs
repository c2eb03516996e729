/*
 * A keyed collection of AdviceView entries built from a dictionary node without a user.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.advices {
    public class AdvicesView : ModelsViews<AdviceView> {
        public AdvicesView(RawNode dictionaryRawNode) : base(dictionaryRawNode) { }
    }
}
