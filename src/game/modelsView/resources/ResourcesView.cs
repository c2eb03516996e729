/*
 * Typed collection of ResourceView; all construction from the dictionary node is left to the
 * ModelsViews base.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.resources
{
    public class ResourcesView : ModelsViews<ResourceView>
    {
        public ResourcesView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
