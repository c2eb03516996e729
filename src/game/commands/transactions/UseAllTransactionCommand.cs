/*
 * Sends the id of the Transaction taken from cp.stack under the transaction key, then reports the
 * use to GameAnalyticsManager.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.transactions;

namespace Assets.game.commands.transactions
{
    public class UseAllTransactionCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public UseAllTransactionCommand(CoreParams cp, IModelParams modelParams)
        {
            var transaction = cp.stack.GetSelf<Transaction>();
            
            Value = new Dictionary<string, object>
            {
                {"transaction", transaction.Id},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("use_transaction", "transaction");
        }
    }
}
