/*
 * Builds a shop transaction's read-only view from a RawNode: names, display prefabs, ordering,
 * purchase limit and flags. It also holds a requirement built through FactoryManager and optional
 * best-deal and offer sub-views. The optional sections are parsed only when their key is present,
 * so BestDeal and Offer otherwise stay null.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using Assets.game.transactions.BestDeal;
using UniLinq;
using UnityEngine;

namespace Assets.game.transactions {

	public class TransactionView : Assets.game.modelsView.ModelView {
		public TransactionView(RawNode node, IUser user) : base(node, user) {
			Category = node.GetString("category", string.Empty);
			Name = node.GetString("name", string.Empty);
			// Active is the only flag that defaults to true; Special, Sale and IsOffer default to
			// false.
			Active = node.GetBool("active", true);
			ImagePrefab = node.GetString("image_prefab", string.Empty);
			ShopCharacter = node.GetString("shop_character", string.Empty);
			Order = node.GetInt("order", 0);
			OldTransactionId = node.GetString("old_transaction_id", string.Empty);
			NextTransactionId = node.GetString("next_transaction_id", string.Empty);
			LimitPurchases = node.GetInt("limit_purchases", 0);
			Special = node.GetBool("special", false);
			Sale = node.GetBool("sale", false);
			BestDeal = !node.CheckKey("best_deal") ? null : new BestdealView(node.GetNode("best_deal", '/'));
			// Unlike best_deal and offer, the requirement node is read without a CheckKey guard.
			Requirement = FactoryManager.Instance.Build<assets.framework.models.requirement.Requirement>(node.GetNode("requirement", '/'), user);
			IsOffer = node.GetBool("is_offer", false);
			if (node.CheckKey("offer")) {
				Offer = new OfferView(node.GetNode("offer", '/'), user);	
			}
			// The stored integer is cast to PurchaseType without a range check; a missing key
			// gives 0.
			PurchaseType = (PurchaseType)node.GetInt("purchase_type", 0);
		}

		public string Category { get; private set; }
		public string Name { get; private set; }
		public bool Active { get; private set; }
		public string ImagePrefab { get; private set; }
		public string ShopCharacter { get; private set; }
		public int Order { get; private set; }
		public string OldTransactionId { get; private set; }
		public bool Special { get; private set; }
		public bool Sale { get; private set; }
		public string NextTransactionId { get; private set; }
		public int LimitPurchases { get; private set; }
		public BestdealView BestDeal { get; private set; }
		public IRequirement Requirement { get; private set; }
		public bool IsOffer { get; private set; }
		public PurchaseType PurchaseType { get; private set; }
		public OfferView Offer;
	}
}
