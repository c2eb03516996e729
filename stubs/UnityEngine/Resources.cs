// Stands in for the Unity engine: Resources (loading from src/Resources), TextAsset and ScriptableObject.
//
// Resources.Load(path, type) looks in src/Resources (an asset bundle looks in its own archive the same way):
// - TextAsset: any file whose name is the path's last part plus an extension ("Lang/Localization" finds
//   "Lang/Localization.csv"); text and bytes are the file's.
// - GameObject (or a component type, which gives that component of the prefab's root): the file
//   "<path>.prefab.json", a tree of objects in this plain format:
//     {
//       "name": "Root",                    the object's name (default: the file's name)
//       "active": true,                    activeSelf (default true)
//       "tag": "Untagged", "layer": 0,     optional
//       "position": [0, 0, 0], "rotation": [0, 0, 0], "scale": [1, 1, 1],   local; rotation in Euler degrees
//       "id": "root",                      optional: a name that references inside this prefab use
//       "components": [
//         { "type": "UnityEngine.SpriteRenderer", "id": "sr", "enabled": true,
//           "fields": { "sortingOrder": 3, "color": [1, 1, 1, 1] } },
//         { "type": "Assets.game.views.SomeView", "fields": { "Label": { "ref": "label" }, "Icon": { "asset": "Icons/a" } } }
//       ],
//       "children": [ { "name": "Child", ... } ]
//     }
//   "type" is a full type name (Transform is always there and is not listed). "fields" sets fields, or
//   properties with a setter, by name: numbers, strings, booleans, enums by name or number, [x, y(, z, w)]
//   for vectors, quaternions (x, y, z, w) and rects (x, y, width, height), [r, g, b(, a)] or "#RRGGBB(AA)"
//   for colours, arrays for arrays and lists, objects for [Serializable] classes, {"ref": id} for an object or
//   component of the same prefab (an object given for a component type gives that component of it), and
//   {"asset": path} for something that Resources.Load gives.
//   The handlers that Unity's inspector wires are fields too:
//   - an EventDelegate list (UIButton.onClick, UIToggle.onChange, UIPopupList.onChange, UIInput.onChange and
//     onSubmit, a tween's onFinished): [{"mTarget": {"ref": id}, "mMethodName": "Method"}], a method of that
//     component, whose parameters (none set in the inspector) take their defaults. A click (OnClick) on an enabled UIButton runs onClick; a UIToggle's or
//     UIPopupList's new value, or a UIInput's new text, runs onChange; the return key runs a UIInput's onSubmit.
//   - the "clips" of an Animation or an Animator: [{"name": "Building_Drop", "length": 0.5, "events":
//     [{"functionName": "OnSetCell", "time": 0.5}]}]. Animation.Play(name), Animator.Play(state) and
//     Animator.SetTrigger(state) play the clip of that name, which sends each event's function to the object
//     as play passes its time; a clip may also show or hide objects under it as it starts:
//     "actives": [{"path": "Visit", "active": true}]. An Animator's "defaultState" names the clip that it plays
//     once it is enabled.
// - A ScriptableObject type: "<path>.asset.json", an object of field values as above.
// - Art (Texture2D, Texture, Sprite, AudioClip, Material) that has no file is a blank placeholder, as is a
//   ScriptableObject with no file (its art fields hold placeholders).
// Loaded assets are kept (EngineLoop.Reset drops them); a prefab asset is outside the scene: it gets no
// Awake or Update and Find does not see it, but Instantiate copies it into the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }

    public sealed class Resources
    {
        static readonly AssetStore store = new AssetStore(new FolderFiles());

        static Resources()
        {
            ResetHooks.Add(store.Clear);
        }

        public static Object Load(string path)
        {
            return store.Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return store.Load(path, systemTypeInstance);
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)store.Load(path, typeof(T));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        // src/Resources on disk.
        sealed class FolderFiles : AssetFiles
        {
            static string Root
            {
                get { return Path.Combine(Application.dataPath, "Resources"); }
            }

            public override IEnumerable<string> FilesIn(string folder)
            {
                string dir = Path.Combine(Root, folder);
                if (!Directory.Exists(dir))
                    yield break;
                foreach (string f in Directory.GetFiles(dir))
                    yield return Path.GetFileName(f);
            }

            public override byte[] Read(string path)
            {
                string full = Path.Combine(Root, path);
                return File.Exists(full) ? File.ReadAllBytes(full) : null;
            }
        }
    }

    // The files that assets load from: src/Resources, or the entries of an asset bundle.
    internal abstract class AssetFiles
    {
        public abstract IEnumerable<string> FilesIn(string folder);

        public abstract byte[] Read(string path);
    }

    internal sealed class AssetStore
    {
        readonly AssetFiles files;
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public AssetStore(AssetFiles files)
        {
            this.files = files;
        }

        public void Clear()
        {
            loaded.Clear();
        }

        public IEnumerable<Object> Loaded
        {
            get { return loaded.Values; }
        }

        static bool IsArt(Type t)
        {
            return t == typeof(Texture2D) || t == typeof(Texture) || t == typeof(Sprite) || t == typeof(AudioClip) || t == typeof(Material);
        }

        public Object Load(string path, Type type)
        {
            if (path == null)
                return null;
            path = path.Replace('\\', '/').TrimStart('/');
            string key = type.FullName + ":" + path;
            Object found;
            if (loaded.TryGetValue(key, out found) && found)
                return found;
            found = LoadNew(path, type);
            if ((object)found != null)
                loaded[key] = found;
            return found;
        }

        Object LoadNew(string path, Type type)
        {
            string baseName = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = (GameObject)Load(path, typeof(GameObject));
                return (object)prefab == null ? null : prefab.GetComponent(type);
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                byte[] json = files.Read(path + ".prefab.json");
                if (json != null)
                    return new PrefabReader(this).Read(json, baseName);
                if (type == typeof(GameObject))
                    return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                byte[] json = files.Read(path + ".asset.json");
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = baseName;
                if (json != null)
                {
                    using (JsonDocument doc = JsonDocument.Parse(json))
                        new PrefabReader(this).SetFields(so, doc.RootElement);
                }
                else
                {
                    FillWithPlaceholders(so, baseName);
                }
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                byte[] data = FindFile(path);
                if (data != null)
                    return new TextAsset(data) { name = baseName };
            }
            return IsArt(type) ? Placeholder(type, baseName) : null;
        }

        byte[] FindFile(string path)
        {
            int slash = path.LastIndexOf('/');
            string folder = slash < 0 ? "" : path.Substring(0, slash);
            string baseName = path.Substring(slash + 1);
            List<string> names = new List<string>(files.FilesIn(folder));
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
            {
                if (name == baseName || (name.StartsWith(baseName + ".", StringComparison.Ordinal) && !name.EndsWith(".meta", StringComparison.Ordinal)
                    && !name.EndsWith(".prefab.json", StringComparison.Ordinal) && !name.EndsWith(".asset.json", StringComparison.Ordinal)))
                    return files.Read(folder.Length == 0 ? name : folder + "/" + name);
            }
            return null;
        }

        internal static Object Placeholder(Type type, string name)
        {
            if (type == typeof(Sprite))
                return Sprite.Placeholder(name);
            if (type == typeof(AudioClip))
                return AudioClip.Placeholder(name);
            if (type == typeof(Material))
                return new Material((Shader)null) { name = name };
            return Texture2D.Placeholder(name);
        }

        static void FillWithPlaceholders(ScriptableObject so, string name)
        {
            foreach (FieldInfo f in so.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (IsArt(f.FieldType) && f.GetValue(so) == null)
                    f.SetValue(so, Placeholder(f.FieldType, name));
            }
        }
    }

    // Builds a prefab asset (or fills an object's fields) from the JSON format described at the top of this file.
    internal sealed class PrefabReader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly AssetStore store;
        readonly Dictionary<string, Object> ids = new Dictionary<string, Object>();
        readonly List<Action> fieldSetters = new List<Action>();

        public PrefabReader(AssetStore store)
        {
            this.store = store;
        }

        public GameObject Read(byte[] json, string defaultName)
        {
            bool wasLoading = EngineLoop.loadingAsset;
            EngineLoop.loadingAsset = true;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    GameObject root = Build(doc.RootElement, null, defaultName);
                    foreach (Action set in fieldSetters)
                        set();
                    return root;
                }
            }
            finally
            {
                EngineLoop.loadingAsset = wasLoading;
            }
        }

        GameObject Build(JsonElement e, Transform parent, string defaultName)
        {
            GameObject go = new GameObject(Str(e, "name") ?? defaultName);
            JsonElement v;
            if (e.TryGetProperty("active", out v))
                go.activeSelfFlag = v.GetBoolean();
            if (e.TryGetProperty("tag", out v))
                go.tag = v.GetString();
            if (e.TryGetProperty("layer", out v))
                go.layer = v.GetInt32();
            Transform t = go.transform;
            if (e.TryGetProperty("position", out v))
                t.localPosition = (Vector3)Convert(v, typeof(Vector3));
            if (e.TryGetProperty("rotation", out v))
                t.localRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3)));
            if (e.TryGetProperty("scale", out v))
                t.localScale = (Vector3)Convert(v, typeof(Vector3));
            if ((object)parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            string id = Str(e, "id");
            if (id != null)
                ids[id] = go;
            if (e.TryGetProperty("components", out v))
            {
                foreach (JsonElement ce in v.EnumerateArray())
                {
                    string typeName = Str(ce, "type");
                    Type type = FindType(typeName);
                    if (type == null)
                        throw new UnityException("Prefab '" + defaultName + "': no component type " + typeName);
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    string cid = Str(ce, "id");
                    if (cid != null)
                        ids[cid] = c;
                    JsonElement flag;
                    if (ce.TryGetProperty("enabled", out flag) && c is Behaviour)
                        ((Behaviour)c).enabledFlag = flag.GetBoolean();
                    JsonElement fields;
                    if (ce.TryGetProperty("fields", out fields))
                    {
                        JsonElement kept = fields.Clone();
                        Component target = c;
                        fieldSetters.Add(() => SetFields(target, kept));
                    }
                }
            }
            if (e.TryGetProperty("children", out v))
            {
                foreach (JsonElement child in v.EnumerateArray())
                    Build(child, t, "GameObject");
            }
            return go;
        }

        static string Str(JsonElement e, string name)
        {
            JsonElement v;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        // In the loaded assemblies, then in the ones they reference (the game's may not be loaded yet).
        internal static Type FindType(string fullName)
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in loaded)
            {
                Type t = a.GetType(fullName, false);
                if (t != null)
                    return t;
            }
            foreach (Assembly a in loaded)
            {
                foreach (AssemblyName reference in a.GetReferencedAssemblies())
                {
                    try
                    {
                        Type t = Assembly.Load(reference).GetType(fullName, false);
                        if (t != null)
                            return t;
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            return null;
        }

        public void SetFields(object target, JsonElement fields)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                bool set = false;
                for (Type t = target.GetType(); t != null && !set; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(p.Name, Members | BindingFlags.DeclaredOnly);
                    if (f != null)
                    {
                        f.SetValue(target, Convert(p.Value, f.FieldType));
                        set = true;
                        continue;
                    }
                    PropertyInfo prop = t.GetProperty(p.Name, Members | BindingFlags.DeclaredOnly);
                    if (prop != null && prop.CanWrite)
                    {
                        prop.SetValue(target, Convert(p.Value, prop.PropertyType));
                        set = true;
                    }
                }
                if (!set)
                    throw new UnityException("No field or property " + p.Name + " on " + target.GetType().FullName);
            }
        }

        object Convert(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null)
                return null;
            if (e.ValueKind == JsonValueKind.Object)
            {
                JsonElement r;
                if (e.TryGetProperty("ref", out r))
                    return Reference(r.GetString(), t);
                if (e.TryGetProperty("asset", out r))
                    return store.Load(r.GetString(), typeof(Object).IsAssignableFrom(t) ? t : typeof(Object));
                object o = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
                SetFields(o, e);
                return o;
            }
            if (t == typeof(string))
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            if (t == typeof(bool))
                return e.GetBoolean();
            if (t == typeof(Color) || t == typeof(Color32))
            {
                Color c = e.ValueKind == JsonValueKind.String ? Hex(e.GetString()) : ToColor(Numbers(e));
                return t == typeof(Color) ? (object)c : (Color32)c;
            }
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Rect))
            {
                float[] n = Numbers(e);
                float x = n.Length > 0 ? n[0] : 0f, y = n.Length > 1 ? n[1] : 0f, z = n.Length > 2 ? n[2] : 0f, w = n.Length > 3 ? n[3] : 0f;
                if (t == typeof(Vector2)) return new Vector2(x, y);
                if (t == typeof(Vector3)) return new Vector3(x, y, z);
                if (t == typeof(Vector4)) return new Vector4(x, y, z, w);
                if (t == typeof(Quaternion)) return new Quaternion(x, y, z, w);
                return new Rect(x, y, z, w);
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                List<object> items = new List<object>();
                foreach (JsonElement x in e.EnumerateArray())
                    items.Add(Convert(x, item));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(item, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        a.SetValue(items[i], i);
                    return a;
                }
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object x in items)
                    list.Add(x);
                return list;
            }
            if (e.ValueKind == JsonValueKind.Number)
                return System.Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(e.GetString(), t, CultureInfo.InvariantCulture);
        }

        object Reference(string id, Type t)
        {
            Object o;
            if (!ids.TryGetValue(id, out o))
                throw new UnityException("No object with id " + id + " in the prefab");
            GameObject go = o as GameObject ?? ((Component)o).gameObject;
            if (t == typeof(GameObject))
                return go;
            if (typeof(Component).IsAssignableFrom(t) && !t.IsInstanceOfType(o))
                return go.GetComponent(t);
            return o;
        }

        static float[] Numbers(JsonElement e)
        {
            List<float> n = new List<float>();
            foreach (JsonElement x in e.EnumerateArray())
                n.Add((float)x.GetDouble());
            return n.ToArray();
        }

        static Color ToColor(float[] n)
        {
            return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
        }

        static Color Hex(string s)
        {
            s = s.TrimStart('#');
            byte[] b = System.Convert.FromHexString(s.Length == 6 ? s + "FF" : s);
            return new Color32(b[0], b[1], b[2], b[3]);
        }
    }
}
