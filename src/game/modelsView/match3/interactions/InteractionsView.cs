/*
 * Typed collection of interaction entries, built from a config node by the shared base class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.interactions
{
    public class InteractionsView : ModelsViews<InteractionView>
    {
        public InteractionsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
