/*
 * A component with no behaviour of its own that only holds inspector references to a transaction
 * item's widgets, collider, fade overlay and popular badge, plus a button placer and a height
 * factor.
 */
using assets.framework.models.resources;
using assets.framework.models.resources.limitedResources;
using Assets.game;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.rewards;
using UnityEngine;

namespace Assets.game.views.Transactions
{
    public class UiTransactionItemOrientationController : MonoBehaviour
    {
        public UIWidget Root;
        public UILabel NameLabel;
        public UILabel PriceLabel;
        public GameObject Amount;
        public GameObject PricePlace;
        public GameObject ResourcePlace;
        public UISprite PriceSprite;
        public BoxCollider ItemCollider;
        public GameObject PopularObject;
        public GameObject Fade;
        public UILabel PopularLabel;
        public UISprite PopularBackground;
        public UILabel StorageFull;

        /// <summary>
        /// Height multiplier with the same name and role as the field on UiShopActionItemView.
        /// </summary>
        public float ShiledAdditionalSize;

        public ButtonPlacer GetButtonPlacer;
    }
}
