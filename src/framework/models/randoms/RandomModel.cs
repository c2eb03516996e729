/*
 * Base for deterministic generators driven by an integer seed, read from the init node's "value"
 * and defaulting to 0.
 */
using assets.framework.core.repositories;
namespace assets.framework.models.randoms
{
    public abstract class RandomModel
    {
        protected RandomModel(RawNode initNode)
        {
            Seed = initNode.GetInt("value", 0);
        }

        public int Seed { get; protected set; }

        public virtual void NextSeed()
        {
            Seed += 1;
        }

        public abstract double GetDouble(bool incSeed = false);
        public abstract int GetInt(int max, bool incSeed = false);

        public int FromRange(int max, int min = 0)
        {
            // Example: max 10 and min 3 draw GetInt(7) and add 3, giving a value from 3 to 9.
            return GetInt(max - min, true) + min;
        }
    }
}
