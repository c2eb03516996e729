/*
 * A kind of present that can be sent to and received from other users. Income maps each init node
 * key to a list of pending present timestamps, and Receive consumes the oldest one for a key.
 * Requirements, rewards, reply id and wither time are read in Initialization, which must run
 * before Send or Receive.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.rewards;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.presents {
    public class Present : LazyModel {
        public Present(string id, RawNode descrNode, RawNode initNode, PresentEvent presentEvent, IUser user) : base(id, descrNode, initNode, presentEvent, user) {
            PresentEvent = presentEvent;
            Income = new Dictionary<string, List<long>>();
            // Each key of the init node is read as a long array into its own list.
            foreach (var pair in _initNode.Dictionary) {
                Income[pair.Key] = new List<long>(_initNode.GetLongArray(pair.Key));
            }
        }
        public readonly PresentEvent PresentEvent;

        public string ReplyId { get; private set; }

        public Requirement SendRequirement { get; set; }
        public Reward SendReward { get; set; }

        public Requirement ReceiveRequirement { get; set; }
        public Reward ReceiveReward { get; set; }

        private int _witherTime;
        public Dictionary<string, List<long>> Income;

        public override void Initialization() {
            ReplyId = _descrNode.GetString("reply_id");
            SendRequirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement_send"), _user);
            ReceiveRequirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement_receive"), _user);
            SendReward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward_send"), _user);
            ReceiveReward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward_receive"), _user);
            _witherTime = _descrNode.GetInt("wither_time");
        }

        /// <summary>
        /// Grants the send reward and raises Send. The send requirement is not checked here.
        /// </summary>
        public void Send(string targetUserId) {
            SendReward.Award();
            Event.Call(PresentEvent.Send, this, new PresentParams(targetUserId), _user);
        }

        /// <summary>
        /// targetUserId must be a key of Income, and an empty list does nothing. The smallest
        /// timestamp is removed: [30, 10, 20] loses 10 and leaves [30, 20]. When values are
        /// duplicated, only the first equal one is removed.
        /// </summary>
        public void Receive(string targetUserId) {
            List<long> arr = Income[targetUserId];
            if (arr.Count > 0) {
                long presentTs = arr[0];
                foreach (long obj in arr) {
                    if (obj < presentTs) {
                        presentTs = obj;
                    }
                }
                arr.Remove(presentTs);
                ReceiveReward.Award();
                Event.Call(PresentEvent.Receive, this, new PresentParams(targetUserId, presentTs), _user);
            }
        }

        /// <summary>
        /// True once time plus the wither time has reached now. For example, time 100, wither 50
        /// and now 150 give 0, so the present has withered.
        /// </summary>
        public bool CheckWither(long time) {
            return time + _witherTime - TimeValue.GetUnixTime() <= 0;
        }
    }
}
