/*
 * Typed collection of cell entries, built from a map node by the shared base class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.pve_maps.zones.battles.cells
{
    public class CellsView : ModelsViews<CellView>
    {
        public CellsView(RawNode node) : base(node)
        {
        }
    }
}
