/*
 * Holds orders that were added but not yet spent, grouped by transaction id and then by order id.
 * The constructor loads the saved orders for every transaction from initNode, then attaches OnAdd
 * to the Add event so later Transaction.Add calls land here too. UseTransactions spends every held
 * order through Transaction.Use, which UsedTransactions records, and then empties the store.
 */
namespace Assets.framework.models.transactions
{
    using assets.framework.core.events;
    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using System;
    using System.Collections.Generic;

    public class UnusedTransactions : ModelBase
    {
        readonly Transactions _transactions;

        readonly Dictionary<string, Dictionary<string, TransactionOrder>> _unusedTransactions;

        public UnusedTransactions(RawNode initNode, Transactions transactions)
        {
            _transactions = transactions;

            _unusedTransactions = new Dictionary<string, Dictionary<string, TransactionOrder>>();
            foreach (var transaction in transactions)
            {
                if (!_unusedTransactions.ContainsKey(transaction.Key))
                {
                    _unusedTransactions[transaction.Key] = new Dictionary<string, TransactionOrder>();
                }

                var orders = initNode.GetNode(transaction.Key, '/');

                foreach (var order in orders.Dictionary)
                {
                    // Each stored entry maps an order id to its time; Convert.ToInt32 throws when
                    // the value is not numeric.
                    _unusedTransactions[transaction.Key][order.Key] = new TransactionOrder(order.Key, Convert.ToInt32(order.Value));
                }
            }

            transactions.Event.Attach(transactions.TransactionEvent.Add, OnAdd, "*UnusedTransactions -> UnusedTransactions");
        }

        public void UseTransactions()
        {
            foreach (var kvParams in _unusedTransactions)
            {
                var transaction = _transactions[kvParams.Key];
                foreach (var param in kvParams.Value)
                {
                    transaction.Use(param.Value);
                }

                // Send fires once per transaction that had orders. With {"t1": {"o1", "o2"}, "t2":
                // {}}, t1 gets two Use calls and one Send, and t2 gets none.
                if (kvParams.Value.Count > 0) transaction.Send();
            }

            _unusedTransactions.Clear();
        }

        void OnAdd(CoreParams cp, IModelParams param)
        {
            var model = cp.stack.GetSelf<Transaction>();
            var transaction = (TransactionEventParams) param;
            if (!_unusedTransactions.ContainsKey(model.Id))
            {
                _unusedTransactions[model.Id] = new Dictionary<string, TransactionOrder>();
            }

            var order = transaction.Order;
            // If this transaction already holds the order id, the order is replaced rather than
            // duplicated.
            _unusedTransactions[model.Id][order.Id] = order;
        }
    }
}
