/*
 * Names the three Unity update loops on which a SyncCaller call can be queued.
 */
namespace Assets.game
{
    public enum SyncCallerLoop
    {
        FixedUpdate,
        Update,
        LateUpdate
    }
}
