/*
 * Collection of element views that pairs each presentation entry with the gameplay entry under the
 * same key.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.elements
{
    public class ElementsMatch3View : ModelsViews<ElementMatch3View>
    {
        private RawNode _match3Node;
        public ElementsMatch3View(RawNode dictionaryRawNode, RawNode match3Node) : base(dictionaryRawNode)
        {
            _match3Node = match3Node;
        }

        protected override ElementMatch3View PublicFactory(RawNode node)
        {
            // The entry's own key selects the matching child of the match3 elements section.
            return new ElementMatch3View(node, _match3Node.GetNode(node.Key,'/'));
        }
    }
}
