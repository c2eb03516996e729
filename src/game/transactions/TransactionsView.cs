/*
 * A collection of TransactionView models; all construction is left to the generic ModelsViews
 * base, given the dictionary node and user.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.transactions;

namespace Assets.game.transactions {
	public class TransactionsView : Assets.game.modelsView.ModelsViews<TransactionView> {
		public TransactionsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user) {}
	}
}
