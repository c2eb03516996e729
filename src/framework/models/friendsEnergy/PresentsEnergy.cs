/*
 * Allows one present per friend per reset period. A handler on the presents Send event counts each
 * present by its target user, and CheckSend permits another only while that count stays below
 * Maximum.
 */
using Assets.framework.models.presents;
using assets.framework.core.repositories;
using assets.framework.core.events;

namespace Assets.framework.models.friendsEnergy
{
    public class PresentsEnergy : FriendsEnergy
    {
        private const int Maximum = 1;

        public PresentsEnergy(RawNode rawNode, Presents presents) : base(rawNode)
        {
            presents.Event.Attach(presents.PresentEvent.Send, OnPresentSent, "*PresentsEnergy -> PresentsEnergy");
        }

        private void OnPresentSent(CoreParams cp, IModelParams param)
        {
            // The cast assumes every Send event carries PresentParams.
            PresentParams presentParams = (PresentParams) param;

            if (!Friends.ContainsKey(presentParams.TargetUserId))
            {
                Friends[presentParams.TargetUserId] = 1;
            }
            else
            {
                // GetEnergy may first clear all counters if the period has rolled over, in which
                // case this target restarts at 1.
                int presentsCount = GetEnergy(presentParams.TargetUserId);
                Friends[presentParams.TargetUserId] = presentsCount + 1;
            }
        }

        public bool CheckSend(string targetUserId)
        {
            var presentsCount = GetEnergy(targetUserId);
            // With Maximum 1, a count of 0 gives 1 and allows sending, while a count of 1 gives 0
            // and blocks it.
            return Maximum - presentsCount >= 1;
        }
    }
}
