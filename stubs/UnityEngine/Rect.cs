// Stands in for the Unity engine: UnityEngine.Rect and UnityEngine.Bounds.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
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

        public float x { get { return xValue; } set { xValue = value; } }
        public float y { get { return yValue; } set { yValue = value; } }
        public float width { get { return widthValue; } set { widthValue = value; } }
        public float height { get { return heightValue; } set { heightValue = value; } }

        public float xMin
        {
            // With a negative width the stub gives the smaller edge: x 10 and width -4 give xMin 6
            // and xMax 10 here, while Unity returns xMin 10 and xMax 6, so the xMin and yMin
            // setters also keep a different far edge.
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

        public static bool operator ==(Rect a, Rect b)
        {
            return a.xValue == b.xValue && a.yValue == b.yValue && a.widthValue == b.widthValue && a.heightValue == b.heightValue;
        }

        public static bool operator !=(Rect a, Rect b)
        {
            return !(a == b);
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

        public override string ToString()
        {
            return "Center: " + centerValue + ", Extents: " + extentsValue;
        }
    }
}
