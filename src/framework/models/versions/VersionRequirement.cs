/*
 * Requirement that passes when the user's versions child reports the configured version as active;
 * Versions.Check throws for a version it does not know.
 */
namespace Assets.framework.models.versions
{
    using assets.framework.core.repositories;
    using assets.framework.models.requirement;
    using assets.framework.models.users;

    public class VersionRequirement : Requirement
    {
        readonly string _version;

        public VersionRequirement(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            _version = rawNode.GetString("version", string.Empty);
        }

        public override bool Check()
        {
            var versions = (Versions)_user.GetChild("versions");
            return versions.Check(_version);
        }
    }
}
