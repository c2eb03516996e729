/*
 * Lazily built collection of Transaction models keyed by id. All of them share one
 * TransactionEvent, whose categories UnusedTransactions and UsedTransactions attach to.
 */
namespace Assets.framework.models.transactions
{
    using assets.framework.core.collections;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    using assets.framework.core.events;

    public class Transactions : LazyModels<Transaction>
    {
        public Transactions(string key, RawNode descrNode, RawNode initNode, TransactionEvent modelEvent, IUser user) :
            base(key, descrNode, initNode, modelEvent, user)
        {
            TransactionEvent = modelEvent;
        }

        public TransactionEvent TransactionEvent { get; private set; }

        /// <summary>
        /// The shared event is cast to TransactionEvent, so any other IModelEvent type throws
        /// InvalidCastException.
        /// </summary>
        public override Transaction PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
        {
            return new Transaction(key, descrNode, initNode, (TransactionEvent)modelEvent, user);
        }
    }
}
