/*
 * Immutable order record holding its id and an integer time read from stored order data.
 */
namespace Assets.framework.models.transactions
{
    public class TransactionOrder
    {
        public TransactionOrder(string id, int time)
        {
            Id = id;
            Time = time;
        }

        public string Id { get; private set; }

        public int Time { get; private set; }
    }    
}
