/*
 * Records spent orders per transaction id. They are loaded first from initNode, then extended by
 * OnUse each time a Transaction raises its Use event, and CheckUsed reports whether a transaction
 * has any recorded order.
 */
namespace Assets.framework.models.transactions
{
    using assets.framework.core.events;
    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using System;
    using System.Collections.Generic;

    public class UsedTransactions : ModelBase
    {
        public UsedTransactions(RawNode initNode, Transactions transactions)
        {
            Transactions = new Dictionary<string, Dictionary<string, TransactionOrder>>();
            foreach (var transaction in transactions)
            {
                if (!Transactions.ContainsKey(transaction.Key))
                {
                    Transactions[transaction.Key] = new Dictionary<string, TransactionOrder>();
                }

                var orders = initNode.GetNode(transaction.Key, '/');

                foreach (var order in orders.Dictionary)
                {
                    // Loading mirrors UnusedTransactions: each order id maps to its integer time.
                    Transactions[transaction.Key][order.Key] = new TransactionOrder(order.Key, Convert.ToInt32(order.Value));
                }
            }

            transactions.Event.Attach(transactions.TransactionEvent.Use, OnUse, "*UnusedTransactions -> UnusedTransactions");
        }

        public Dictionary<string, Dictionary<string, TransactionOrder>> Transactions { get; private set; }

        void OnUse(CoreParams cp, IModelParams param)
        {
            var model = cp.stack.GetSelf<Transaction>();
            var transaction = (TransactionEventParams)param;
            if (!Transactions.ContainsKey(model.Id))
            {
                Transactions[model.Id] = new Dictionary<string, TransactionOrder>();
            }

            var order = transaction.Order;
            // Stores a fresh TransactionOrder with the same id and time rather than the event's
            // instance; a repeated order id overwrites the earlier entry.
            Transactions[model.Id][order.Id] = new TransactionOrder(order.Id, order.Time);
        }

        public bool CheckUsed(string transactionId)
        {
            // An id that is not in the collection and was never used has no entry, so it throws
            // KeyNotFoundException instead of returning false.
            return Transactions[transactionId].Values.Count > 0;
        }
    }
}
