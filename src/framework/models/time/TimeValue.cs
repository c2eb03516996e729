/*
 * Gives Unix time in seconds, corrected by a Shift that aligns the local clock with the server. If
 * the server says 1000 while the local clock reads 990, Shift becomes 10, and a later local 995
 * reports 1005. Passing 0 resets Shift.
 */
namespace assets.framework.models.time 
{
    using System;

    class TimeValue
    {
        private static readonly DateTime UnixTime = new DateTime(1970, 1, 1);

        public static double Shift { get; private set; }

        public static long GetUnixTime(long ts = 0)
        {
            return ts != 0 ? ts : (long) ((DateTime.UtcNow - UnixTime).TotalSeconds + Shift);
        }

        public static double GetUnixTimeDouble(double ts = 0)
        {
            return ts != 0 ? ts : (DateTime.UtcNow - UnixTime).TotalSeconds + Shift;
        }

        public static void SetServerTime(double serverTime)
        {
            Shift = serverTime != 0 ? serverTime - (DateTime.UtcNow - UnixTime).TotalSeconds : 0d;
        }
    }
}
