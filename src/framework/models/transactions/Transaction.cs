/*
 * Represents one configurable transaction. Price and url are read at construction, but
 * Requirement, Reward and ResourcePrice are built by the factory only in Initialization, so Use
 * needs Initialization to have run first. Add, Use and Send each raise a TransactionEvent
 * category, which UnusedTransactions and UsedTransactions listen for to track pending and spent
 * orders.
 */
namespace Assets.framework.models.transactions
{
    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using assets.framework.models.prices;
    using assets.framework.models.requirement;
    using assets.framework.models.rewards;
    using assets.framework.models.users;

    public class Transaction : LazyModel
    {
        public Transaction(string id, RawNode descrNode, RawNode initNode, TransactionEvent transactionEvent, IUser user) : 
            base(id, descrNode, initNode, transactionEvent, user)
        {
            TransactionEvent = transactionEvent;

            // Missing keys fall back to a price of 0 and an empty url.
            Price = descrNode.GetInt("price", 0);
            Url = descrNode.GetString("url", string.Empty);
        }

        public TransactionEvent TransactionEvent { get; private set; }

        public IRequirement Requirement { get; private set; }

        public IReward Reward { get; private set; }

        public IPrice ResourcePrice { get; private set; }

        public int Price { get; private set; }

        public string Url { get; private set; }

        public override void Initialization()
        {
            Requirement = assets.framework.core.factories.FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);

            Reward = assets.framework.core.factories.FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward", '/'), _user);

            ResourcePrice = assets.framework.core.factories.FactoryManager.Instance.Build<Price>(_descrNode.GetNode("resource_price", '/'), _user);
        }

        public void Add(TransactionOrder order)
        {
            Event.Call(TransactionEvent.Add, this, new TransactionEventParams(order), _user);
        }

        public void Use(TransactionOrder order)
        {
            // The reward is granted before the resource price is paid, and the Use event fires
            // only after both return.
            Reward.Award();
            ResourcePrice.Pay();
            Event.Call(TransactionEvent.Use, this, new TransactionEventParams(order), _user);
        }

        /// <summary>
        /// Raises UseAll with no params; UnusedTransactions calls this once per transaction after
        /// spending its pending orders.
        /// </summary>
        public void Send()
        {
            Event.Call(TransactionEvent.UseAll, this, null, _user);
        }
    }
}
