/*
 * Decides whether a version is active. A version counts as active if it is in the given list or
 * its node has active set to true. With the list ["1.2"], "1.2" passes even if its node says
 * false, and an unknown name throws.
 */
using System;
namespace Assets.framework.models.versions
{
    using assets.framework.core.models;
    using System.Collections.Generic;
    using assets.framework.core.repositories;

    public class Versions : ModelBase
    {
        readonly RawNode _versions;

        readonly List<string> _activeVesrions;

        public Versions(RawNode versions, List<string> activeVersions)
        {
            _versions = versions;
            _activeVesrions = activeVersions;
        }

        public bool Check(string version)
        {
            if (!_versions.CheckKey(version))
            {
                throw new Exception("Unknown version " + version);
            }
            return _activeVesrions.Contains(version) || _versions.GetNode(version, '/').GetBool("active", false);
        }
    }
}
