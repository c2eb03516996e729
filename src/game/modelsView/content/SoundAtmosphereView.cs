/*
 * Describes one sound atmosphere from its node. It holds large and small sound lists with separate
 * int delay lists, a main sound name, a loop type that defaults to 0, and a cross-fade time read
 * from "main_cross_fade" that defaults to 1. Each sound list and its delay list are read
 * independently, and their lengths are not compared here.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.content {
    public class SoundAtmosphereView : ModelView {
        public float CrossFadeTime { get; private set; }
        public List<string> LargeSounds { get; private set; }
        public List<string> SmallSounds { get; private set; }
        public string MainSounds { get; private set; }
        public int LoopType { get; private set; }
        public List<int> LargeDelay { get; private set; }
        public List<int> SmallDelay { get; private set; }

        public SoundAtmosphereView(RawNode node) : base(node) {
            LargeSounds = new List<string>(node.GetStringArray("large_sounds"));
            SmallSounds = new List<string>(node.GetStringArray("small_sounds"));
            MainSounds = node.GetString("main_sounds", string.Empty);
            LargeDelay = new List<int>(node.GetIntArray("large_delay"));
            SmallDelay = new List<int>(node.GetIntArray("small_delay"));
            CrossFadeTime = node.GetFloat("main_cross_fade", 1f);
            LoopType = node.GetInt("loop_type", 0);
        }
    }
}
