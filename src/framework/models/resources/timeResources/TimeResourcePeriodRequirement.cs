/*
 * Requirement that passes during a window inside a repeating cycle. The cycle is counted from the
 * resource's timestamp. The elapsed time, taken modulo Period, must lie strictly between From and
 * To.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.resources.timeResources
{
    public class TimeResourcePeriodRequirement : Requirement
    {
        public double From { get; private set; }
        public double To { get; private set; }
        public double Period { get; private set; }

        public TimeResourcePeriodRequirement(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            From = rawNode.GetDouble("from_time");
            To = rawNode.GetDouble("to_time");
            Period = rawNode.GetDouble("period");
        }
        public override bool Check()
        {
            TimeResource resource = Path.PathResult.GetResult<TimeResource>();
            // Take Amount = 1000, now = 1250 and Period = 100: the remainder is 50, which passes
            // for From = 10 and To = 60. Period must be at least 1 after truncation, or the modulo
            // throws. A timestamp in the future gives a negative remainder in C#.
            long timer = (TimeValue.GetUnixTime() - resource.Amount) % (long)Period;
            return ((long)From < timer && (long)To > timer);
        }
    }
}
