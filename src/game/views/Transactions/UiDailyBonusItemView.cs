/*
 * Card for one day of the daily bonus, built on the base transaction card. Init stores the bonus
 * action, subscribes to its made event and removes the other card behaviours from the object
 * before base Init calls LoadData, which places up to two reward visuals, sets the amount label
 * and creates the claim button. Clicking claims the bonus only while its requirement and price
 * pass. Both a made event and a claim grey out the button, and the subscription is dropped when it
 * first fires or when the card is destroyed.
 */
using System;
using assets.framework.models.rewards;
using Assets.framework.models.transactions;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Boosters;
using Assets.game.views.Buttons;
using Assets.game.views.rewards;
using UnityEngine;
using Action = Assets.framework.models.actions.Action;
using ButtonType = Assets.game.views.Buttons.ButtonType;
using Assets.game.modelsView.dailyBonus;
using assets.framework.core.events;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using assets.framework.models.resources.resources;
using assets.framework.core.factories;

namespace Assets.game.views.Transactions
{
    public class UiDailyBonusItemView : UiBaseTransactionItemView
    {
        public ButtonPlacer GetButtonPlacer;
        public GameObject AdditionalResourcePlace;

        private Action _dailyBonus;
        private UiButtonTextController _getButton;
        private bool _isResourceAdded;

        public void Init(StateManager stateManager, Action dailyBonus, ResourceView resourveView, int number, UIDraggableCamera draggableCamera)
        {
            // _dailyBonus must be set before base.Init, because base Init calls LoadData, which
            // reads it.
            _dailyBonus = dailyBonus;
            _dailyBonus.Event.Attach(_dailyBonus.ActionEvent.made, OnGetBonus, "UiDailyBonusItemView -> Init");
            // Integer addition runs before the string join, so number 0 gives "1 " followed by the
            // localized day text.
            NameLabel.text = number + 1 + " " + Localization.Get("ui-day_1");
            PricePlace.SetActive(false);
            PopularObject.SetActive(false);
            // Other item-view behaviours from the shared prefab are removed so only this one
            // handles the card. Unity's Destroy takes effect at the end of the frame.
            var conv = GetComponent<UiShopConverterItemView>();
            if (conv != null)
            {
                Destroy(conv);
            }

            var action = GetComponent<UiShopActionItemView>();
            if (action != null)
            {
                Destroy(action);
            }

            var item = GetComponent<UiTransactionsItemView>();
            if (item != null)
            {
                Destroy(item);
            }

            // No TransactionView is passed, so View stays null for daily bonus cards.
            base.Init(stateManager, null, resourveView, draggableCamera);
        }

        void OnGetBonus(CoreParams coreParams, IModelParams modelParams)
        {
            if (_getButton != null)
                _getButton.ChangeState(ButtonColor.Inactive);

            // Detaching here makes the handler run only once.
            if (_dailyBonus != null)
                _dailyBonus.Event.Detach(_dailyBonus.ActionEvent.made, OnGetBonus);
        }

        public override void LoadData()
        {
            base.LoadData();
            InitButtons();

            // The cast assumes the bonus reward is a CompositeReward; each inner reward is built
            // into a RewardView by the factory, keyed on its Type.
            var compositeReward = _dailyBonus.Reward as CompositeReward;
            
            foreach (var reward in compositeReward.Rewards)
            {
                var rewardView =(RewardView) FactoryManager.Instance.Build<StateManager, Reward>(typeof(RewardView), reward.Type, StateManager, reward);
                if (rewardView.Hidden)
                {
                    continue;
                }
                

                if (!string.IsNullOrEmpty(rewardView.BoosterId))
                {
                    var boosterView = StateManager.Views.Match3View.BoosterMatch3View[rewardView.BoosterId];
                    // The first visual goes into ResourcePlace and any later one into
                    // AdditionalResourcePlace. Once a second is added, ResourcePlace is moved to
                    // (65, 100) so both fit.
                    var boosterGo = StateManager.Display.AddChild(!_isResourceAdded
                        ? ResourcePlace
                        : AdditionalResourcePlace, "BoosterViewObject", true);
                    var booster = boosterGo.GetComponent<BoosterViewObject>();
                    if (_isResourceAdded)
                    {
                        ResourcePlace.transform.localPosition = new Vector3(65, 100);
                    }

                    if (ScreenInfo.IsMobile)
                    {
                        NGUITools.SetChildLayer(booster.transform.parent, LayerMask.NameToLayer("PortraitUI"));
                    }

                    booster.SetBooster(StateManager, boosterView, 0);
                    booster.OverlayIcon.enabled = false;
                    // Booster amounts get a "*" prefix, the label is shifted 40 units left and the
                    // resource sprite is hidden.
                    Amount.AmountLabel.text = "*" + GameHelper.GetDigitString(rewardView.Amount);
                    Amount.AmountLabel.transform.localPosition -= new Vector3(40,0);
                    Amount.AmountSprite.enabled = false;
                    //! берем ID самого первого ресурса в пакете, его и приплюсуем/анимируем
                    ResourceId = reward.PinReward().PathResult.GetResult<IResource>().Id;
                    _isResourceAdded = true;
                }

                // A reward with both a BoosterId and a ShopPrefab goes through both branches and
                // places two visuals.
                if (!string.IsNullOrEmpty(rewardView.ShopPrefab))
                {                    
                    var resource = StateManager.Display.AddChild(!_isResourceAdded
                        ? ResourcePlace
                        : AdditionalResourcePlace, rewardView.ShopPrefab, false);

                    if (_isResourceAdded)
                    {
                        ResourcePlace.transform.localPosition = new Vector3(65, 100);
                    }

                    if (ScreenInfo.IsMobile)
                    {
                        NGUITools.SetChildLayer(resource.transform.parent, LayerMask.NameToLayer("PortraitUI"));
                    }

                    var particles = resource.GetComponentsInChildren<ParticleSystem>();
                    foreach (var particle in particles)
                    {
                        particle.Play();
                    }
                    
                    Amount.AmountLabel.text = GameHelper.GetDigitString(rewardView.Amount);
                    Amount.AmountSprite.enabled = true;
                    // ! берем ID самого первого ресурса в пакете, его и приплюсуем/анимируем
                    var resourceView = StateManager.Views.ContentsView[rewardView.IconSmall];
                    Amount.AmountSprite.atlas = StateManager.Display.LoadAtlas(resourceView);
                    Amount.AmountSprite.spriteName = resourceView.Sprite;
                    ResourceId = reward.PinReward().PathResult.GetResult<IResource>().Id;
                    _isResourceAdded = true;
                }
            }
        }

        private void InitButtons()
        {
            // The button prefab name comes from the placer, as "button_" + size + "_" + type.
            GameObject obj =
                    StateManager.Display.AddChild(
                            GetButtonPlacer.gameObject,
                            "button_" + GetButtonPlacer.ButtonSize + "_" + GetButtonPlacer.ButtonType, true);
            _getButton = obj.GetComponent<UiButtonTextController>();
            _getButton.Init(StateManager, GetButtonPlacer);
            _getButton.TextLabel.text = Localization.Get("ui-achievements_get_award_btn");
            UIEventListener.Get(obj).onClickCustom += OnBuyResource;
            // A bonus that is not yet claimable shows an inactive button from the start; the click
            // still reaches OnBuyResource, which checks again.
            if (!_dailyBonus.Requirement.Check() || !_dailyBonus.Price.Check())
            {
                _getButton.ChangeState(ButtonColor.Inactive);
            }
        }

        /// <inheritdoc />
        public override void OnBuyResource(GameObject go)
        {
            base.OnBuyResource(go);



            // Make runs only when both checks pass, so clicks on an unclaimable day only start the
            // base collider timer.
            if (_dailyBonus.Requirement.Check() && _dailyBonus.Price.Check())
            {
                _dailyBonus.Make();
                Animate();
                _getButton.ChangeState(ButtonColor.Inactive);
                
            }
        }

        protected override void OnDestoyed()
        {
            base.OnDestoyed();

            // Detaches here as well, for cards destroyed before the bonus was claimed.
            if (_dailyBonus != null)
                _dailyBonus.Event.Detach(_dailyBonus.ActionEvent.made, OnGetBonus);
        }
    }
}
