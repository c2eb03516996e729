/*
 * Data for a present event: the other user's id and, for a receipt, the timestamp taken. Send
 * leaves the timestamp at its default of 0.
 */
using assets.framework.core.events;

namespace Assets.framework.models.presents {
    public class PresentParams : IModelParams {
        public PresentParams(string targetUserId = null, long presentTs = 0) {
            TargetUserId = targetUserId;
            PresentTs = presentTs;
        }

        public string TargetUserId { get; private set; }
        public long PresentTs { get; private set; }
    }
}
