// Stands in for the Unity engine: the renderers (Renderer, SpriteRenderer, MeshRenderer, SkinnedMeshRenderer,
// TrailRenderer), TextMesh, MeshFilter, Mesh, Gizmos and LayerMask. They keep what the code sets and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[1];

        // The materials that this renderer made its own copies of (a copied renderer owns none yet).
        [NonSerialized]
        HashSet<Material> owned = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                    shared = new Material[1];
                shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = (Material[])value.Clone(); }
        }

        // Like Unity: reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (shared.Length == 0)
                    shared = new Material[1];
                return Own(0);
            }
            set
            {
                sharedMaterial = value;
                owned.Add(value);
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[shared.Length];
                for (int i = 0; i < shared.Length; i++)
                    result[i] = Own(i);
                return result;
            }
            set
            {
                sharedMaterials = value;
                owned.UnionWith(value);
            }
        }

        Material Own(int i)
        {
            if ((object)shared[i] == null || !owned.Contains(shared[i]))
            {
                shared[i] = (object)shared[i] == null ? new Material((Shader)null) : new Material(shared[i]);
                owned.Add(shared[i]);
            }
            return shared[i];
        }

        public virtual Bounds bounds
        {
            // A zero-size box at the transform's position, while Unity's bounds enclose the drawn
            // geometry, so mesh, skinned and trail renderers report no size here.
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        MaterialPropertyBlock block;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public override Bounds bounds
        {
            get
            {
                if ((object)sprite == null)
                    return base.bounds;
                Bounds local = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                // Only scale is applied to the size, not rotation, so a sprite turned by 45
                // degrees keeps its unturned width and height here, while Unity's world box grows
                // to hold the turned sprite.
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z))));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = Color.white;

        public int fontSize { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The getter hands back the stored array itself, while Unity returns a copy, so writing
        /// into the returned array changes the mesh only in this stub.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public int[] triangles { get; set; } = new int[0];

        public Vector3[] normals { get; private set; } = new Vector3[0];

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]];
                Vector3 face = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
                for (int k = 0; k < 3; k++)
                    n[triangles[i + k]] += face;
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            normals = n;
        }
    }

    // Editor drawing: the stand-in has no scene view, so it only keeps the colour.
    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null
        };

        // The project's own layers are set up in the editor; the stand-in numbers them from 8 in the order asked.
        public static int NameToLayer(string layerName)
        {
            lock (names)
            {
                int i = names.IndexOf(layerName);
                if (i >= 0)
                    return i;
                if (string.IsNullOrEmpty(layerName) || names.Count >= 32)
                    return -1;
                // An unknown name becomes a new layer here, while Unity returns -1, so a misspelt
                // name still yields a layer number.
                names.Add(layerName);
                return names.Count - 1;
            }
        }
    }
}
