// Stands in for the Unity engine: AudioClip and AudioSource. No sound is made; a source keeps its settings and
// plays for the clip's length (a missing sound is a placeholder clip of no length).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }

        internal static AudioClip Placeholder(string name)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized]
        bool playing;
        [NonSerialized]
        float startedAt;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public float volume { get; set; } = 1f;

        public float panStereo { get; set; }

        float Elapsed
        {
            get { return Time.unscaledTime - startedAt; }
        }

        float Length
        {
            get { return (object)clip == null ? 0f : clip.length; }
        }

        public bool isPlaying
        {
            get { return playing && (object)clip != null && (loop || Elapsed < Length); }
        }

        // The playback position in seconds.
        public float time
        {
            get
            {
                if (!isPlaying)
                    return 0f;
                return loop && Length > 0f ? Elapsed % Length : Elapsed;
            }
            set { startedAt = Time.unscaledTime - value; }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
