// Stands in for the Unity engine: AssetBundle and its requests. A bundle's bytes are a zip archive whose entries
// load as the files of src/Resources do (see Resources.cs); bytes that are not an archive give an empty bundle,
// in which art still loads as placeholders. An asset is named by its path in the archive or, as in Unity, by its
// file's name with or without the extension ("map_marker" or "map_marker.prefab" for
// Common/Build/Prefabs/UI/map_marker/map_marker.prefab.json). Requests finish at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }

        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
    }

    public class AssetBundle : Object
    {
        sealed class ZipFiles : AssetFiles
        {
            readonly Dictionary<string, byte[]> entries;

            public ZipFiles(Dictionary<string, byte[]> entries)
            {
                this.entries = entries;
            }

            public override IEnumerable<string> FilesIn(string folder)
            {
                string prefix = folder.Length == 0 ? "" : folder + "/";
                foreach (string name in entries.Keys)
                {
                    if (name.StartsWith(prefix, StringComparison.Ordinal) && name.IndexOf('/', prefix.Length) < 0)
                        yield return name.Substring(prefix.Length);
                }
            }

            public override byte[] Read(string path)
            {
                byte[] data;
                return entries.TryGetValue(path, out data) ? data : null;
            }
        }

        readonly Dictionary<string, byte[]> entries;
        readonly AssetStore store;

        AssetBundle(Dictionary<string, byte[]> entries)
        {
            this.entries = entries;
            store = new AssetStore(new ZipFiles(entries));
        }

        /// <summary>
        /// Unity's AssetBundle.LoadFromMemory gives null for bytes that are not a bundle. Here a
        /// bundle is always returned, and bytes that are null or not a zip give one with no
        /// entries.
        /// </summary>
        internal static AssetBundle FromBytes(byte[] bytes)
        {
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes ?? new byte[0]), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/", StringComparison.Ordinal))
                            continue;
                        using (Stream s = e.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            entries[e.FullName.Replace('\\', '/')] = m.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
            }
            return new AssetBundle(entries);
        }

        // The first prefab of the archive, else its first file.
        public Object mainAsset
        {
            get
            {
                List<string> names = new List<string>(entries.Keys);
                names.Sort(StringComparer.Ordinal);
                foreach (string n in names)
                {
                    if (n.EndsWith(".prefab.json", StringComparison.Ordinal))
                        return store.Load(n.Substring(0, n.Length - ".prefab.json".Length), typeof(GameObject));
                }
                return names.Count == 0 ? null : store.Load(names[0], typeof(Object));
            }
        }

        public Object LoadAsset(string name, Type type)
        {
            return store.Load(PathOf(name), type);
        }

        string PathOf(string name)
        {
            string bare = name.EndsWith(".prefab", StringComparison.Ordinal) ? name.Substring(0, name.Length - ".prefab".Length) : name;
            List<string> names = new List<string>(entries.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string n in names)
            {
                string file = n.Substring(n.LastIndexOf('/') + 1);
                if (n == bare + ".prefab.json" || file == bare + ".prefab.json")
                    return n.Substring(0, n.Length - ".prefab.json".Length);
                if (n == name || file == name)
                    return n;
            }
            return name;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = LoadAsset(name, type) };
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            List<Object> all = new List<Object>();
            foreach (string n in entries.Keys)
            {
                Object o = n.EndsWith(".prefab.json", StringComparison.Ordinal)
                    ? store.Load(n.Substring(0, n.Length - ".prefab.json".Length), typeof(GameObject))
                    : store.Load(n, typeof(Object));
                if ((object)o != null)
                    all.Add(o);
            }
            return new AssetBundleRequest { allAssets = all.ToArray(), asset = all.Count > 0 ? all[0] : null };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object o in store.Loaded)
                    Destroy(o);
            }
            store.Clear();
            destroyed = true;
        }
    }
}
