// Stands in for the Unity engine: AnimationCurve and Keyframe (a Hermite curve through the keys, clamped at the ends).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        float timeValue;
        float valueValue;
        float inTangentValue;
        float outTangentValue;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            timeValue = time;
            valueValue = value;
            inTangentValue = inTangent;
            outTangentValue = outTangent;
        }

        public float time { get { return timeValue; } set { timeValue = value; } }
        public float value { get { return valueValue; } set { valueValue = value; } }
        public float inTangent { get { return inTangentValue; } set { inTangentValue = value; } }
        public float outTangent { get { return outTangentValue; } set { outTangentValue = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
        }

        public Keyframe[] keys
        {
            get { return keyList.ToArray(); }
            set
            {
                keyList = new List<Keyframe>(value ?? new Keyframe[0]);
                keyList.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        // Adds a key and returns its index; -1 when a key at that time exists already.
        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < keyList.Count; i++)
            {
                if (keyList[i].time == key.time)
                    return -1;
                if (keyList[i].time > key.time)
                {
                    keyList.Insert(i, key);
                    return i;
                }
            }
            keyList.Add(key);
            return keyList.Count - 1;
        }

        /// <summary>
        /// There is no preWrapMode or postWrapMode here, so every curve clamps outside its end
        /// keys. In Unity, a Loop or PingPong wrap mode repeats the curve instead.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = keyList.Count;
            if (n == 0)
                return 0f;
            if (time <= keyList[0].time)
                return keyList[0].value;
            if (time >= keyList[n - 1].time)
                return keyList[n - 1].value;
            int i = 1;
            while (keyList[i].time < time)
                i++;
            Keyframe a = keyList[i - 1];
            Keyframe b = keyList[i];
            float dt = b.time - a.time;
            if (dt <= 0f)
                return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                return a.value;
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value
                + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value
                + (s3 - s2) * dt * b.inTangent;
        }
    }
}
