// Stands in for the Unity engine: Texture, Texture2D (with a real pixel buffer), RenderTexture, Cubemap and Sprite.
// Nothing is drawn; art that is missing is a blank placeholder.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32,
        ARGB32
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public enum SpriteMeshType
    {
        FullRect
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>
        /// The mipmap and linear arguments are ignored here; Unity uses them to allocate mip levels
        /// and pick linear or sRGB sampling.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            base.width = width;
            base.height = height;
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        public override int width
        {
            get { return base.width; }
            set { throw new UnityException("Texture2D width can't be set; use Resize."); }
        }

        public override int height
        {
            get { return base.height; }
            set { throw new UnityException("Texture2D height can't be set; use Resize."); }
        }

        // The pixels are made on the first write, so big blank textures cost nothing.
        Color[] Pixels()
        {
            if (pixels == null)
                pixels = new Color[width * height];
            return pixels;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels == null || width == 0 || height == 0)
                return Color.clear;
            // Always clamps here, whatever wrapMode holds; Unity repeats out-of-range coordinates
            // when the wrap mode is Repeat, its default for new textures.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            Pixels()[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])Pixels().Clone();
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            Color[] p = Pixels();
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i;
                    int py = y + j;
                    if (px >= 0 && py >= 0 && px < width && py < height)
                        p[py * width + px] = colors[j * blockWidth + i];
                }
            }
        }

        // Reads from RenderTexture.active; nothing is ever rendered there, so the area reads blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            if (pixels == null)
                return;
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, Color.clear);
            }
        }

        public void Apply()
        {
        }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.pixels = pixels == null ? null : (Color[])pixels.Clone();
            return copy;
        }

        internal static Texture2D Placeholder(string name)
        {
            Texture2D t = new Texture2D(8, 8);
            t.name = name;
            return t;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public static RenderTexture active { get; set; }
    }

    public class Cubemap : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect
        {
            get { return rect; }
        }

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        // In local units: the rect's size over pixelsPerUnit, placed by the pivot.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.FullRect);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.FullRect);
        }

        /// <summary>
        /// extrude and meshType are ignored here; Unity uses them to build the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.name = (object)texture == null ? "" : texture.name;
            return s;
        }

        internal static Sprite Placeholder(string name)
        {
            Sprite s = Create(Texture2D.Placeholder(name), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }
}
