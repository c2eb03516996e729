/*
 * Reads one interaction entry: a sound name, an effect name and an exchange effect name, each an
 * empty string when its key is absent.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.interactions
{
    public class InteractionView : ModelView
    {
        public InteractionView(RawNode node) : base(node)
        {
            Sound = node.GetString("sound", string.Empty);
            Effect = node.GetString("effect", string.Empty);
            ExchangeEffect = node.GetString("exchange_effect", string.Empty);
        }

        public string Sound { get; private set; }

        public string Effect { get; private set; }

        public string ExchangeEffect { get; private set; }
    }
}
