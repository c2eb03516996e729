/*
 * Typed collection of effect entries, built from a config node by the shared base class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.effects
{
    public class EffectsView : ModelsViews<EffectView>
    {
        public EffectsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
