/*
 * Describes one audio entry read from its node. Strings default to empty, both delays to 0, volume
 * to 1 and IsOne to false. Resources is copied from the "resources" string array.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.content {
    public class AudioView : ModelView {
        public string Path { get; private set; }
        public string Source { get; private set; }
        public string Clip { get; private set; }
        public float DelayToPlayAgain { get; private set; }
        public float DelayToPlay { get; private set; }
        public List<string> Resources { get; private set; }
        public string Extension { get; private set; }
        public bool IsOne { get; private set; }
        public float VolumeBase { get; private set; }

        public AudioView(RawNode node) : base(node) {
            Path = node.GetString("path", string.Empty);
            Source = node.GetString("source", string.Empty);
            Clip = node.GetString("clip", string.Empty);
            // The "delay" key feeds DelayToPlayAgain and "delay_first" feeds DelayToPlay, so the
            // key names do not mirror the property names.
            DelayToPlayAgain = node.GetFloat("delay", 0f);
            DelayToPlay = node.GetFloat("delay_first", 0f);
            Extension = node.GetString("extension", string.Empty);
            Resources = new List<string>(node.GetStringArray("resources"));
            VolumeBase = node.GetFloat("volume", 1f);
            IsOne = node.GetBool("is_one", false);
        }
    }
}
