// Stands in for the Unity engine: UnityEngine.Rect and UnityEngine.Bounds.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float xValue;
        float yValue;
        float widthValue;
        float heightValue;

        public Rect(float x, float y, float width, float height)
        {
            xValue = x;
            yValue = y;
            widthValue = width;
            heightValue = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        public static Rect zero
        {
            get { return new Rect(0f, 0f, 0f, 0f); }
        }

        public float x { get { return xValue; } set { xValue = value; } }
        public float y { get { return yValue; } set { yValue = value; } }
        public float width { get { return widthValue; } set { widthValue = value; } }
        public float height { get { return heightValue; } set { heightValue = value; } }

        public Vector2 position
        {
            get { return new Vector2(xValue, yValue); }
            set { xValue = value.x; yValue = value.y; }
        }

        public Vector2 size
        {
            get { return new Vector2(widthValue, heightValue); }
            set { widthValue = value.x; heightValue = value.y; }
        }

        public Vector2 center
        {
            get { return new Vector2(xValue + widthValue / 2f, yValue + heightValue / 2f); }
            set { xValue = value.x - widthValue / 2f; yValue = value.y - heightValue / 2f; }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
        }

        public float xMin
        {
            get { return Math.Min(xValue, xValue + widthValue); }
            set { float old = xMax; xValue = value; widthValue = old - xValue; }
        }

        public float yMin
        {
            get { return Math.Min(yValue, yValue + heightValue); }
            set { float old = yMax; yValue = value; heightValue = old - yValue; }
        }

        public float xMax
        {
            get { return Math.Max(xValue, xValue + widthValue); }
            set { widthValue = value - xValue; }
        }

        public float yMax
        {
            get { return Math.Max(yValue, yValue + heightValue); }
            set { heightValue = value - yValue; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return Contains(new Vector2(point.x, point.y));
        }

        public static bool operator ==(Rect a, Rect b)
        {
            return a.xValue == b.xValue && a.yValue == b.yValue && a.widthValue == b.widthValue && a.heightValue == b.heightValue;
        }

        public static bool operator !=(Rect a, Rect b)
        {
            return !(a == b);
        }

        public bool Equals(Rect other)
        {
            return this == other;
        }

        public override bool Equals(object other)
        {
            return other is Rect && this == (Rect)other;
        }

        public override int GetHashCode()
        {
            return xValue.GetHashCode() ^ (widthValue.GetHashCode() << 2) ^ (yValue.GetHashCode() >> 2) ^ (heightValue.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", xValue, yValue, widthValue, heightValue);
        }
    }

    public struct Bounds
    {
        Vector3 centerValue;
        Vector3 extentsValue;

        public Bounds(Vector3 center, Vector3 size)
        {
            centerValue = center;
            extentsValue = size * 0.5f;
        }

        public Vector3 center { get { return centerValue; } set { centerValue = value; } }
        public Vector3 extents { get { return extentsValue; } set { extentsValue = value; } }

        public Vector3 size
        {
            get { return extentsValue * 2f; }
            set { extentsValue = value * 0.5f; }
        }

        public Vector3 min
        {
            get { return centerValue - extentsValue; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return centerValue + extentsValue; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extentsValue = (max - min) * 0.5f;
            centerValue = min + extentsValue;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public override string ToString()
        {
            return "Center: " + centerValue + ", Extents: " + extentsValue;
        }
    }
}
