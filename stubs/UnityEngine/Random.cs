// Stands in for the Unity engine: UnityEngine.Random (int Range with max exclusive, float Range with max inclusive).
namespace UnityEngine
{
    public sealed class Random
    {
        static readonly System.Random generator = new System.Random();

        // Between 0 and 1, both inclusive.
        public static float value
        {
            get { return generator.Next(0x1000001) / (float)0x1000000; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (min < max)
                return min + (int)(generator.NextDouble() * ((long)max - min));
            return max + 1 + (int)(generator.NextDouble() * ((long)min - max));
        }

        public static int RandomRange(int min, int max)
        {
            return Range(min, max);
        }
    }
}
