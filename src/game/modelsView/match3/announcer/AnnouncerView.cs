/*
 * Reads one announcer entry from config: a title, an effect name and a sound name, each an empty
 * string when its key is absent.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.announcer
{
    public class AnnouncerView : ModelView
    {
        public AnnouncerView(RawNode node) : base(node)
        {
            Title = node.GetString("title", string.Empty);
            FxEffect = node.GetString("fx_effect", string.Empty);
            SoundFx = node.GetString("sound_fx", string.Empty);
        }

        public string Title { get; private set; }

        public string FxEffect { get; private set; }

        public string SoundFx { get; private set; }
    }
}
