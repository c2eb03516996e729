/*
 * Event payload carrying the TransactionOrder that a Transaction's Add or Use event concerns.
 */
namespace Assets.framework.models.transactions
{
    using assets.framework.core.events;

    public class TransactionEventParams : IModelParams
    {
        public TransactionEventParams(TransactionOrder order)
        {
            Order = order;
        }

        public TransactionOrder Order { get; private set; }
    }    
}
