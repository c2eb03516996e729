/*
 * The three event categories a Transaction raises: Add when an order is queued, Use when it is
 * spent, and UseAll after a batch.
 */
namespace Assets.framework.models.transactions
{
    using assets.framework.core.events;

    public class TransactionEvent : IModelEvent
    {
        public readonly EventCategory Add = new EventCategory(string.Empty);

        public readonly EventCategory Use = new EventCategory(string.Empty);

        public readonly EventCategory UseAll = new EventCategory(string.Empty);
    }
}
