// Stands in for the Unity engine: Animator (parameters, triggers and the state that Play sets), the animator
// controllers, and the legacy Animation with its clips. Nothing is animated: a clip of a placeholder has no
// length, so Play ends at once unless the clip was given a length; a clip's events are sent to the object
// as play passes their times, and a clip's "actives" show or hide objects under it as it starts. An
// Animator's states are its clips, by name: a state plays its clip when Play names it, a trigger of its name
// is set or, for its defaultState, once it is enabled, and sends the clip's events the same way.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;

        public int fullPathHash
        {
            get { return Animator.StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName); }
        }

        public int nameHash
        {
            get { return fullPathHash; }
        }

        public int shortNameHash
        {
            get
            {
                int dot = stateName.LastIndexOf('.');
                return Animator.StringToHash(dot < 0 ? stateName : stateName.Substring(dot + 1));
            }
        }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }
    }

    public class Animator : Behaviour, IFrameUpdate
    {
        static uint[] crcTable;

        // The states' clips (a prefab gives them: "clips": [{"name", "length", "events"}]).
        AnimationClip[] clips = new AnimationClip[0];
        [NonSerialized]
        AnimationClip playing;
        [NonSerialized]
        float playStart;
        [NonSerialized]
        int nextEvent;

        // Parameters and state are play-time state: a copy starts without them.
        [NonSerialized]
        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized]
        Dictionary<int, int> ints = new Dictionary<int, int>();
        [NonSerialized]
        HashSet<int> triggers = new HashSet<int>();
        [NonSerialized]
        string currentState = "";
        [NonSerialized]
        int currentStateHash;

        [NonSerialized]
        bool entered;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // The state that it plays once it is enabled, as its controller's default state (unset: none, it waits
        // for Play or a trigger).
        public string defaultState { get; set; }

        // A CRC-32 of the name, as the engine's parameter and state ids are.
        public static int StringToHash(string name)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetTrigger(string name)
        {
            triggers.Add(StringToHash(name));
            if (State(StringToHash(name)) != null)
                Play(name);
        }

        public void SetTrigger(int id) { triggers.Add(id); }
        public void ResetTrigger(string name) { triggers.Remove(StringToHash(name)); }

        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(StringToHash(name), out value) && value;
        }

        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }

        public void Play(string stateName)
        {
            currentState = stateName ?? "";
            currentStateHash = 0;
            Begin(State(StringToHash(currentState.Substring(currentState.LastIndexOf('.') + 1))));
        }

        public void Play(int stateNameHash)
        {
            currentState = "";
            currentStateHash = stateNameHash;
            Begin(State(stateNameHash));
        }

        // The clip of the state with this name hash, short or under the base layer.
        AnimationClip State(int hash)
        {
            return Array.Find(clips, c => c != null && (StringToHash(c.name) == hash || StringToHash("Base Layer." + c.name) == hash));
        }

        void Begin(AnimationClip c)
        {
            if ((object)c != null)
                c.SetActives(transform);
            playing = c;
            playStart = Time.time;
            nextEvent = 0;
        }

        void IFrameUpdate.FrameUpdate()
        {
            if (!entered && isActiveAndEnabled && !string.IsNullOrEmpty(defaultState))
            {
                entered = true;
                if ((object)playing == null)
                    Play(defaultState);
            }
            if ((object)playing == null || !isActiveAndEnabled)
                return;
            AnimationEvent[] events = playing.events ?? new AnimationEvent[0];
            AnimationClip clip = playing;
            while (playing == clip && nextEvent < events.Length && events[nextEvent].time <= Time.time - playStart)
                gameObject.SendMessage(events[nextEvent++].functionName, SendMessageOptions.DontRequireReceiver);
        }

        public void StopPlayback()
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = currentStateHash != 0 ? "#" + currentStateHash : currentState };
        }
    }

    // An event of a clip: when play passes its time, functionName is sent to the animated object.
    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    // An object under the animated one (path from it) that an Animation's or Animator's clip shows or hides as it starts:
    // the curve of its active state.
    [Serializable]
    public sealed class AnimationActiveCurve
    {
        public string path;
        public bool active;
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }

        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public AnimationActiveCurve[] actives { get; set; } = new AnimationActiveCurve[0];

        // Shows or hides the objects under root that the clip's actives name, as the clip starts.
        internal void SetActives(Transform root)
        {
            foreach (AnimationActiveCurve curve in actives ?? new AnimationActiveCurve[0])
            {
                Transform t = root.Find(curve.path);
                if (t != null)
                    t.gameObject.SetActive(curve.active);
            }
        }
    }

    public class Animation : Behaviour, IFrameUpdate
    {
        AnimationClip defaultClip;
        // The named clips that Play(name) plays (a prefab gives them: "clips": [{"name", "length", "events",
        // "actives": [{"path", "active"}]}]).
        AnimationClip[] clips = new AnimationClip[0];
        [NonSerialized]
        AnimationClip current;
        [NonSerialized]
        float playStart;
        [NonSerialized]
        float playEnd = float.NegativeInfinity;
        [NonSerialized]
        int nextEvent;
        [NonSerialized]
        bool playing;

        public bool playAutomatically { get; set; } = true;

        public AnimationClip clip
        {
            get
            {
                if ((object)defaultClip == null)
                    defaultClip = new AnimationClip { name = name };
                return defaultClip;
            }
            set { defaultClip = value; }
        }

        public bool isPlaying
        {
            get { return playing && Time.time < playEnd; }
        }

        public bool Play()
        {
            return Begin(clip);
        }

        public bool Play(string animation)
        {
            AnimationClip c = Array.Find(clips, x => x != null && x.name == animation);
            if ((object)c == null)
                c = (object)defaultClip != null && defaultClip.name == animation ? defaultClip : new AnimationClip { name = animation };
            return Begin(c);
        }

        bool Begin(AnimationClip c)
        {
            c.SetActives(transform);
            current = c;
            playing = true;
            playStart = Time.time;
            playEnd = Time.time + c.length;
            nextEvent = 0;
            return true;
        }

        public void Stop()
        {
            playing = false;
        }

        void IFrameUpdate.FrameUpdate()
        {
            if (!playing || !isActiveAndEnabled)
                return;
            AnimationEvent[] events = current.events ?? new AnimationEvent[0];
            while (playing && nextEvent < events.Length && events[nextEvent].time <= Time.time - playStart)
                gameObject.SendMessage(events[nextEvent++].functionName, SendMessageOptions.DontRequireReceiver);
        }
    }
}
