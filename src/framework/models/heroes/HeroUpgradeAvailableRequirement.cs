/*
 * Passes only while no hero in the user's "heroes" collection is in the middle of an upgrade. It
 * fails at the first hero whose InUpgrade is true, and an empty collection passes.
 */
#region

using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

#endregion

namespace Assets.framework.models.heroes
{
    public class HeroUpgradeAvailableRequirement : Requirement
    {
        public HeroUpgradeAvailableRequirement(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            Heroes heroes = (Heroes) _user.GetChild("heroes");
            foreach (var pair in heroes)
            {
                if (pair.Value.InUpgrade())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
