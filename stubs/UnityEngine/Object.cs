// Stands in for the Unity engine: UnityEngine.Object, the base of every engine object
// (name, Instantiate, Destroy, DontDestroyOnLoad, FindObjectOfType, and the null checks of destroyed objects).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;

        internal int instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
        internal bool destroyed;
        internal bool dontDestroyOnLoad;
        string objectName = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null)
                return false;
            return Same(this, o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Like Unity: a destroyed object equals null, though the reference is still there.
        static bool Same(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
                return true;
            if (bNull)
                return a.destroyed;
            if (aNull)
                return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return Same(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !Same(a, b);
        }

        public static implicit operator bool(Object exists)
        {
            return !Same(exists, null);
        }

        // Destroying runs at the end of the frame (or after t seconds); DestroyImmediate at once.
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            obj.DestroyNow();
        }

        // Instantiate of an object that is not part of a GameObject (a material, a texture, ...).
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
            copy.destroyed = false;
            return copy;
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if ((object)target == null)
                return;
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // For a child object this stub marks the root, so the whole hierarchy survives; Unity
            // accepts only root objects, or components on them, and logs a warning otherwise.
            if ((object)go != null)
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            else
                target.dontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindLive(type, false))
                return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineLoop.FindLive(typeof(T), false))
                found.Add((T)o);
            return found.ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, position, rotation);
        }
    }
}
