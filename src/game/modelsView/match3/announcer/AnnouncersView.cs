/*
 * Typed collection of announcer entries, built from a config node by the shared base class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.announcer
{
    public class AnnouncersView : ModelsViews<AnnouncerView>
    {
        public AnnouncersView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
