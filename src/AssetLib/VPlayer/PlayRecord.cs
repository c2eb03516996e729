/*
 * Plain data holder for one play result: a FirstExchange integer list plus step, score, damage,
 * seed and factor counters and a win flag.
 */
using System.Collections.Generic;

namespace Assets.AssetLib.VPlayer
{
    class PlayRecord
    {
        public List<int> FirstExchange = new List<int>();
        public int Steps;
        public int Score;
        public int FinalScore;
        public int Damage;
        public int Seed;
        public int FuuuFactor;
        public bool Win;
    }
}
