/*
 * Typed collection of booster color entries, built from the node passed in by the shared base
 * class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.boosters_match3
{
    public class BoosterColorsView : ModelsViews<BoosterColorView>
    {
        public BoosterColorsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
