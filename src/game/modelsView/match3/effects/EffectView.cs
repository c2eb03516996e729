/*
 * Reads one match3 effect's sound settings: in-sounds as a raw key-value map, the out, default and
 * deflect sound names, and a one-shot flag.
 */
using System.Collections.Generic;

namespace Assets.game.modelsView.match3.effects
{
    using assets.framework.core.repositories;

    public class EffectView : ModelView
    {
        public EffectView(RawNode node) : base(node)
        {
            // The effect_in_sound section is kept as its raw dictionary rather than parsed into
            // typed fields.
            EffectInSoundFx = node.GetNode("effect_in_sound", '/').Dictionary;
            EffectOutSoundFx = node.GetString("effect_out_sound", string.Empty);
            EffectDefaultSoundFx = node.GetString("effect_default_sound", string.Empty);
            DeflectSoundFx = node.GetString("deflect_sound", string.Empty);
            OneShot = node.GetBool("one_shot");
        }

        public string EffectOutSoundFx { get; private set; }

        public string EffectDefaultSoundFx { get; private set; }

        public string DeflectSoundFx { get; private set; }

        public bool OneShot { get; private set; }

        public Dictionary<string, object> EffectInSoundFx { get; private set; }
    }
}
