// Stands in for the Unity engine: UnityEngine.GameObject (components, activation, find by name/path/tag, messages).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GameObject. Each object keeps a component list headed by its own Transform
    /// and registers itself with EngineLoop. Finds, activation changes and messages all go through
    /// that registry.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool activeSelfFlag = true;
        Transform ownTransform;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = EngineLoop.loadingAsset;
            ownTransform = new Transform();
            ownTransform.ownerObject = this;
            components.Add(ownTransform);
            EngineLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return tagName; }
            // Any string is accepted here, and null becomes "Untagged". Unity instead throws when
            // a tag is not defined in its tag list, and CompareTag does no such check here either.
            set { tagName = value ?? "Untagged"; }
        }

        /// <summary>
        /// This stub stores any number, unlike Unity, which logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                    return false;
                for (Transform t = ownTransform; (object)t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeSelfFlag)
                        return false;
                }
                return true;
            }
        }

        public bool CompareTag(string tag)
        {
            return tagName == tag;
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
                return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy)
                EngineLoop.HierarchyActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.ownerObject = this;
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                    return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(this, typeof(T), found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(this, type, includeInactive, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, typeof(T), includeInactive, found, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = ownTransform; (object)t != null; t = t.parentTransform)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.GetComponent(type);
                if ((object)c != null)
                    return c;
            }
            return null;
        }

        static void Collect<T>(GameObject go, Type type, List<T> found)
        {
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    found.Add((T)(object)c);
            }
        }

        // Depth first, the object itself first, like Unity.
        static bool CollectInChildren<T>(GameObject go, Type type, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return false;
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    found.Add((T)(object)c);
                    if (firstOnly)
                        return true;
                }
            }
            foreach (Transform child in go.ownTransform.children.ToArray())
            {
                if (CollectInChildren(child.gameObject, type, includeInactive, found, firstOnly) && firstOnly)
                    return true;
            }
            return false;
        }

        // Finds an active object by name, or by a path like "Parent/Child" ("/Root/Child" starts at the scene's roots).
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            if (name.Contains("/"))
            {
                bool fromRoot = name.StartsWith("/");
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string firstName = cut < 0 ? path : path.Substring(0, cut);
                foreach (GameObject go in EngineLoop.SceneObjects())
                {
                    if ((fromRoot && (object)go.ownTransform.parentTransform != null) || go.name != firstName)
                        continue;
                    Transform found = cut < 0 ? go.ownTransform : go.ownTransform.Find(path.Substring(cut + 1));
                    if ((object)found != null && found.gameObject.activeInHierarchy)
                        return found.gameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.tagName == tag && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        /// <summary>
        /// This gives an empty array for an unknown tag. Unity throws for a tag that is not
        /// defined, and so does FindGameObjectWithTag there.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.tagName == tag && go.activeInHierarchy)
                    found.Add(go);
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in ownTransform.SelfAndDescendants())
            {
                if (go.activeInHierarchy)
                    received |= Deliver(go, methodName, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        static bool Deliver(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.destroyed)
                    continue;
                MethodInfo m = MessageMethods.Find(mb.GetType(), methodName, value);
                if (m == null)
                    continue;
                received = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                EngineLoop.Call(mb, m, args);
            }
            return received;
        }

        internal override void DestroyNow()
        {
            EngineLoop.DestroyGameObject(this);
        }
    }
}
