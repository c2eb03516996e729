/*
 * Collection of booster views that pairs each presentation entry with the gameplay entry of the
 * same key.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.boosters_match3
{
    public class BoostersMatch3View : ModelsViews<BoosterMatch3View>
    {
        private RawNode _match3Node;

        public BoostersMatch3View(RawNode dictionaryRawNode, RawNode match3Node) : base(dictionaryRawNode)
        {
            _match3Node = match3Node;
        }

        protected override BoosterMatch3View PublicFactory(RawNode node)
        {
            // The entry's own key selects its match3 section, so both trees are matched by the
            // same booster key.
            return new BoosterMatch3View(node, _match3Node.GetNode(node.Key, '/'));
        }
    }
}
