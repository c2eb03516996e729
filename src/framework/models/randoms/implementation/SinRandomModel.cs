/*
 * Derives a pseudo-random value from the sine of the seed, so the same seed always yields the same
 * value.
 */
using System;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
namespace Assets.framework.models.randoms.implementation
{
    public class SinRandomModel : RandomModel
    {
        public SinRandomModel(RawNode initNode) : base(initNode)
        {
        }

        public override double GetDouble(bool incSeed = false)
        {
            if (incSeed == true)
            {
                NextSeed();
            }

            // Scales sin(seed) by 2^32, keeps the low 16 bits and divides by 65536, which gives a
            // value in [0, 1) even for a negative sine. For example, seed 1 gives 42104/65536,
            // about 0.64.
            return (((long)(Math.Sin(Seed) * 4294967296.0) & 0xffff) / (double)(0x10000));
        }

        public override int GetInt(int max, bool incSeed = false)
        {
            if (max < 0){
                throw new ArgumentOutOfRangeException("max", max, "max must be >= 0");
            }

            
            // Truncation gives 0 to max-1 for a positive max, and 0 when max is 0.
            return (int)(GetDouble(incSeed) * max);
        }
    }
}
