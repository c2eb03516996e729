/*
 * Kinds of purchase; the enum declares no values, so only its zero default exists.
 */
namespace Assets.game.transactions {
	public enum PurchaseType {
	}
}
