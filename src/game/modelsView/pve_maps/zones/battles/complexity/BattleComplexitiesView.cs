/*
 * Typed collection of BattleComplexityView entries; it adds nothing beyond passing the node to its
 * base class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.pve_maps.zones.battles.complexity
{
    public class BattleComplexitiesView : ModelsViews<BattleComplexityView>
    {
        public BattleComplexitiesView(RawNode node) : base(node)
        {
        }
    }
}
