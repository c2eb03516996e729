/*
 * Item view for one resource converter in the resources shop. Init removes the transactions,
 * shop-action and daily-bonus behaviours from the same object, initialises the base, syncs its
 * state once, then subscribes to changes of the player's limited resource. LoadData shows the
 * converter's source amount, the reward icon, the prefab and a price computed from that same
 * source amount. On each resource change, OnChangeResource re-runs Check, reports flips through
 * OnChangeActive and refreshes the labels. OnDestoyed removes the subscription.
 */
using System;
using assets.framework.core.events;
using Assets.game;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.Prices;
using Assets.game.views.Prices.SetAmount;
using Assets.game.views.rewards;
using assets.framework.core.factories;
using UnityEngine;

namespace Assets.game.views.Transactions
{
    public class UiShopConverterItemView : UiBaseTransactionItemView
    {
        private Assets.framework.models.converters.Converter _converter;

        private UILabel _amount;

        public UILabel StorageFull;

        /// <summary>
        /// Last known Check result; it starts false, so the first true result raises
        /// OnChangeActive.
        /// </summary>
        private bool _check;

        private assets.framework.models.resources.limitedResources.LimitedResource _resource;

        /// <summary>
        /// Called with this item and the new Check result whenever that result flips; the resources
        /// shop hides the item or turns it into the storage-full placeholder on false.
        /// </summary>
        public Action<UiShopConverterItemView, bool> OnChangeActive;

        public void Init(StateManager stateManager, TransactionView view, ResourceView resourceView, Assets.framework.models.converters.Converter converter, UIDraggableCamera draggableCamera)
        {
            _converter = converter;
            var uiTransactions = GetComponent<UiTransactionsItemView>();
            if (uiTransactions != null)
                Destroy(uiTransactions);

            var uiShopActions = GetComponent<UiShopActionItemView>();
            if (uiShopActions != null)
                Destroy(uiShopActions);

            var uiDailyBonus = GetComponent<UiDailyBonusItemView>();
            if (uiDailyBonus != null)
                Destroy(uiDailyBonus);

            StorageFull.gameObject.SetActive(false);

            base.Init(stateManager, view, resourceView, draggableCamera);

            PopularObject.SetActive(false);

            // Runs once before subscribing, to sync _check and the labels; it returns early while
            // the converter or View is null and uses _amount, which LoadData sets.
            OnChangeResource(null, null);
            _resource = stateManager.Player.LimitedResources[resourceView.Id];
            // From here on, every change of this limited resource re-runs the check and the label
            // refresh.
            _resource.Event.Attach(_resource.LimitedResourceEvent.changed, OnChangeResource, "UiShopConverterItemView->Init");
        }

        public override void LoadData()
        {
            NameLabel.text = Localization.Get(View.Name);

            var reward = (SetAmountRewardView)FactoryManager.Instance.Build<StateManager, assets.framework.models.rewards.SetAmountReward>(typeof(SetAmountRewardView), _converter.Reward.Type, StateManager, _converter.Reward);

            _amount = Amount.AmountLabel;
            // The amount shown is Source(), and the price label is computed from the same value
            // through the price calculator, so both stay in step.
            _amount.text = GameHelper.GetDigitString(_converter.Source());
            var sprite = Amount.AmountSprite;
            var resourceView = StateManager.Views.ContentsView[reward.IconSmall];
            sprite.atlas = StateManager.Display.LoadAtlas(resourceView);
            sprite.spriteName = resourceView.Sprite;

            if (!string.IsNullOrEmpty(View.ImagePrefab))
            {
                var resourceGo = StateManager.Display.LoadPrefab(View.ImagePrefab);
                var resourcePos = resourceGo.transform.localPosition;
                _resourceGo = Instantiate(resourceGo) as GameObject;
                _resourceGo.transform.parent = ResourcePlace.transform;
                _resourceGo.transform.localScale = Vector3.one;
                _resourceGo.transform.localPosition = resourcePos;
                if (ScreenInfo.IsMobile)
                    NGUITools.SetChildLayer(_resourceGo.transform.parent, LayerMask.NameToLayer("PortraitUI"));
                ParticleSystem[] ps = _resourceGo.GetComponentsInChildren<ParticleSystem>();
                foreach (var particleSystem in ps)
                {
                    particleSystem.Play();
                }
            }

            // The price view is used only for its icon; the label text comes from the calculator
            // instead.
            var price = (SetAmountPriceView)FactoryManager.Instance.Build<StateManager, assets.framework.models.prices.SetAmountPrice>(typeof(SetAmountPriceView), _converter.Price.Price.Type, StateManager, _converter.Price.Price);
            PriceLabel.text = GameHelper.GetDigitString(_converter.Price.Calculator.Number(_converter.Source()));
            if (StateManager.Views.ContentsView.Exist(price.IconSmall))
            {
                var resourcePriceView = StateManager.Views.ContentsView[price.IconSmall];
                PriceSprite.atlas = StateManager.Display.LoadAtlas(resourcePriceView);
                PriceSprite.spriteName = resourcePriceView.Sprite;
            }
            else
                PriceSprite.enabled = false;
        }

        /// <summary>
        /// Replaces the amount, price and name with the localized storage-full text and shows the
        /// fade; the resources shop uses this for the placeholder item.
        /// </summary>
        public override void DisableIcons()
        {
            base.DisableIcons();
            Amount.gameObject.SetActive(false);
            PricePlace.SetActive(false);
            NameLabel.gameObject.SetActive(false);
            StorageFull.text = Localization.Get("ui-shop_storage_full");
            StorageFull.gameObject.SetActive(true);
            Fade.SetActive(true);
        }

        public override void OnBuyResource(GameObject go)
        {
            base.OnBuyResource(go);
            if (_converter.Check())
            {
                // The price is checked against the same source amount that Make then receives.
                if (!_converter.Price.Check(_converter.Source()))
                {
                    if (OnPriceNotCheck != null)
                        OnPriceNotCheck();
                    return;
                }
                ItemCollider.enabled = false;
                _converter.Make(_converter.Source());
                Animate();
            }

        }

        private void OnChangeResource(CoreParams coreParams, IModelParams modelParams)
        {
            if (_converter == null || View == null) return;
            var check = _converter.Check();

            // When the result flips to false, the listener is told and the labels are left as they
            // are; on a flip to true or no change, the labels are refreshed.
            if (_check != check)
            {
                _check = check;

                if (OnChangeActive != null)
                    OnChangeActive(this, check);

                if (!check) return;
            }

            var s = _converter.Source();

            var t = s;

            // The label holds GetDigitString output, so this comparison with the plain number
            // skips the rewrite only when both texts match.
            if (_amount.text != t.ToString())
                _amount.text = GameHelper.GetDigitString(t);

            var p = _converter.Price.Calculator.Number(s);

            if (PriceLabel.text != p.ToString())
                PriceLabel.text = GameHelper.GetDigitString(p);
        }

        /// <summary>
        /// Detaches the handler, so a destroyed item gets no more change events from the resource.
        /// </summary>
        protected override void OnDestoyed()
        {
            base.OnDestoyed();
            if (_resource != null)
            {
                _resource.Event.Detach(_resource.LimitedResourceEvent.changed, OnChangeResource);
            }
        }
    }
}
