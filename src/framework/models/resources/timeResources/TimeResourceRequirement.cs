/*
 * Requirement that passes while the time resource's timestamp lies strictly in the future, meaning
 * its period has not yet run out.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.resources.timeResources
{
    public class TimeResourceRequirement : Requirement
    {
        public TimeResourceRequirement(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            TimeResource resource = Path.PathResult.GetResult<TimeResource>();
            return resource.Amount > TimeValue.GetUnixTime();
        }
    }
}
