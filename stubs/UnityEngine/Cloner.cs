// Stands in for the Unity engine's Object.Instantiate: copies a GameObject tree with its components.
// Fields are copied as Unity's serializer would (public or [SerializeField] fields of serializable types:
// primitives, strings, enums, structs, engine objects, [Serializable] classes, arrays and lists of them);
// the stand-ins' own components (this assembly) have all their fields copied but [NonSerialized] ones, which
// hold play-time state. A reference to an object of the copied tree points at its copy; other references
// stay shared. Awake/OnEnable then run on the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 7;
        static readonly object Skip = new object();

        sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(Object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component)
                source = ((Component)original).gameObject;
            if ((object)source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefComparer());
            List<KeyValuePair<GameObject, GameObject>> pairs = new List<KeyValuePair<GameObject, GameObject>>();
            GameObject root = CopyObjects(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            Transform st = source.transform;
            if ((object)parent != null && !worldPositionStays)
            {
                rt.SetParent(parent, false);
            }
            else
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
                rt.localScale = st.lossyScale;
                if ((object)parent != null)
                    rt.SetParent(parent, true);
            }
            if (position.HasValue)
                rt.position = position.Value;
            if (rotation.HasValue)
                rt.rotation = rotation.Value;

            List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
            foreach (KeyValuePair<GameObject, GameObject> p in pairs)
            {
                foreach (Component c in p.Key.components)
                {
                    if (c is Transform || c.destroyed)
                        continue;
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.ownerObject = p.Value;
                    Behaviour b = c as Behaviour;
                    if ((object)b != null)
                        ((Behaviour)copy).enabledFlag = b.enabledFlag;
                    p.Value.components.Add(copy);
                    map[c] = copy;
                    comps.Add(new KeyValuePair<Component, Component>(c, copy));
                }
            }
            foreach (KeyValuePair<Component, Component> p in comps)
                CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
            foreach (KeyValuePair<Component, Component> p in comps)
                EngineLoop.Track(p.Value);
            foreach (KeyValuePair<GameObject, GameObject> p in pairs)
            {
                foreach (Component c in p.Value.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null && !mb.destroyed && !p.Value.isAsset && p.Value.activeInHierarchy)
                        EngineLoop.AwakeAndEnable(mb);
                }
            }
            return map[original];
        }

        static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<GameObject, GameObject>> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfFlag = source.activeSelf;
            Transform t = copy.transform;
            Transform s = source.transform;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            if ((object)parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            map[source] = copy;
            map[s] = t;
            pairs.Add(new KeyValuePair<GameObject, GameObject>(source, copy));
            foreach (Transform child in s.children)
                CopyObjects(child.gameObject, t, map, pairs);
            return copy;
        }

        static bool IsStandIn(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = IsStandIn(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!standIn && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)))
                        continue;
                    object value = CopyValue(f.GetValue(from), standIn, map, depth);
                    if (value != Skip)
                        f.SetValue(to, value);
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
                return false;
            return (t.IsValueType && IsStandIn(t)) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, bool standIn, Dictionary<Object, Object> map, int depth)
        {
            // For a user component's field, a null array, list or [Serializable] class value stays
            // null in the copy here, while Unity's serializer gives the copy an empty array or
            // list or a new instance with default fields.
            if (value == null)
                return null;
            Object o = value as Object;
            if ((object)o != null)
            {
                Object copy;
                return map.TryGetValue(o, out copy) ? copy : o;
            }
            Type t = value.GetType();
            if (t.IsValueType || value is string)
                return value;
            if (depth >= MaxDepth)
                return standIn ? value : Skip;
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), standIn, map, depth + 1);
                    if (item != Skip)
                        copy.SetValue(item, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    object c = CopyValue(item, standIn, map, depth + 1);
                    copy.Add(c == Skip ? null : c);
                }
                return copy;
            }
            Delegate d = value as Delegate;
            if (d != null)
                return standIn ? Retarget(d, map) : Skip;
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(value is IEnumerable))
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, copy, t, map, depth + 1);
                return copy;
            }
            return standIn ? value : Skip;
        }

        static Delegate Retarget(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Object target = part.Target as Object;
                Object copy;
                Delegate moved = part;
                if ((object)target != null && map.TryGetValue(target, out copy))
                    moved = Delegate.CreateDelegate(part.GetType(), copy, part.Method);
                result = Delegate.Combine(result, moved);
            }
            return result;
        }
    }
}
