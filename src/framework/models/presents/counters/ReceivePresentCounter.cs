/*
 * A counter that adds one for every present the user receives. It listens to the Receive event of
 * the user's "presents" collection between Attach and Detach.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.quests.triggers.counters;
using assets.framework.models.users;

namespace Assets.framework.models.presents.counters {
    public class ReceivePresentCounter : Counter {
        private readonly Presents _presents;

        public ReceivePresentCounter(RawNode descrNode, CounterEvent counterEvent, IUser user) : base(counterEvent, user) {
            _presents = (Presents) user.GetChild("presents");
        }

        public override void Attach() {
            _presents.Event.Attach(_presents.PresentEvent.Receive, OnPresentReceived, "*ReceivePresentCounter -> Attach");

        }

        /// <summary>
        /// Removes the same handler that Attach added, ending the count.
        /// </summary>
        public override void Detach() {
            _presents.Event.Detach(_presents.PresentEvent.Receive, OnPresentReceived);
        }

        private void OnPresentReceived(CoreParams cp, IModelParams param) {
            Inc(1);
        }
    }
}
