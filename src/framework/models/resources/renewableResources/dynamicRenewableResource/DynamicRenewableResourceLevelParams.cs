/*
 * Event parameters for a level switch, holding the previous level id ("0" when none was set) and
 * the new one.
 */
using assets.framework.core.events;

namespace Assets.framework.models.resources.renewableResources.dynamicRenewableResource {
    public class DynamicRenewableResourceLevelParams : IModelParams {
        public DynamicRenewableResourceLevelParams(string oldLevelId, string levelId) {
            OldLevel = oldLevelId;
            Level = levelId;
        }

        public string OldLevel { get; private set; }

        public string Level { get; private set; }
    }
}
