/*
 * Recovery time, step and renewable maximum of one level, read from its description node.
 */
namespace assets.framework.models.resources.renewableResources.dynamicRenewableResource {
    public class DynamicRenewableResourceLevelInfo {
        public int RecoveryTime { get; set; }
        public int RenewableMaximum { get; set; }
        public int RecoveryStep { get; set; }
    }
}
