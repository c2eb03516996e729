/*
 * Item view for one shop action, such as buying a shield. Init removes the converter, transactions
 * and daily-bonus behaviours from the same object, initialises the base, and hides the popular
 * badge. LoadData fills the amount, icon, prefab and price from the action's reward and price
 * views. OnBuyResource runs the action only when both its requirement and its price pass. Each
 * frame, Update compares the stored shield cooldown with the current Unix time for shield items
 * and switches the fade overlay and the countdown dialog.
 */
using System;
using Assets.framework.models.actions;
using Assets.game;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.Prices;
using Assets.game.views.rewards;
using assets.framework.core.factories;
using UnityEngine;

namespace Assets.game.views.Transactions
{
    public class UiShopActionItemView : UiBaseTransactionItemView
    {
        /// <summary>
        /// Height multiplier for Root on non-mobile screens; for example, a height of 200 with 1.5
        /// becomes 300, truncated to int.
        /// </summary>
        public float ShiledAdditionalSize;

        private Assets.framework.models.actions.Action _action;

        private GameObject _dialogFade;
        private UILabel _dialogFadeTitle;
        private UILabel _dialogFadeText;

        public void Init(StateManager stateManager, TransactionView view, ResourceView resourceView, Assets.framework.models.actions.Action action, GameObject dialogFade, UILabel dialogFadeTitle, UILabel dialogFadeText, UIDraggableCamera draggableCamera)
        {
            _action = action;

            _dialogFade = dialogFade;
            _dialogFadeText = dialogFadeText;
            _dialogFadeTitle = dialogFadeTitle;

            // One item object carries every item behaviour, so the ones this item does not use are
            // destroyed here.
            var uiConverters = GetComponent<UiShopConverterItemView>();
            if (uiConverters != null)
                Destroy(uiConverters);

            var uiTransactions = GetComponent<UiTransactionsItemView>();
            if (uiTransactions != null)
                Destroy(uiTransactions);


            var uiDailyBonus = GetComponent<UiDailyBonusItemView>();
            if (uiDailyBonus != null)
                Destroy(uiDailyBonus);

            // Stays hidden unless LoadData finds a second reward to show as the cooldown.
            NameLabel.enabled = false;

            base.Init(stateManager, view, resourceView, draggableCamera);

            PopularObject.SetActive(false);


            ResourceId = ResourceView.Id;
            if (!ScreenInfo.IsMobile)
            {
                Root.SetDimensions((int)Root.localSize.x, (int)(Root.localSize.y * ShiledAdditionalSize));
            }
        }

        public override void LoadData()
        {
            var reward = (RewardView)FactoryManager.Instance.Build<StateManager, assets.framework.models.rewards.IReward>(typeof(RewardView), _action.Reward.Type, StateManager, _action.Reward);
            // The first reward decides the amount label: a time-resource reward is shown as a
            // duration, any other as a plain number.
            var view = reward.RewardsView[0];
            if (view is TimeResourceRewardView)
            {
                Amount.AmountLabel.text = GetTitleShieldTime(view.Amount);
                if (reward.RewardsView.Count > 1)
                {
                    NameLabel.enabled = true;
                    // A second reward, if present, is treated as the cooldown length and shown
                    // after the localized cooldown prefix.
                    NameLabel.text = Localization.Get("ui-cooldown") + GetShieldTime(reward.RewardsView[1].Amount);
                }
                else
                {
                    NameLabel.enabled = false;
                }
            }
            else
            {
                Amount.AmountLabel.text = GameHelper.GetDigitString(view.Amount);
            }

            var sprite = Amount.AmountSprite;
            var resourceView = StateManager.Views.ContentsView[view.IconSmall];
            sprite.atlas = StateManager.Display.LoadAtlas(resourceView);
            sprite.spriteName = resourceView.Sprite;

            if (!string.IsNullOrEmpty(View.ImagePrefab))
            {
                var resourceGo = StateManager.Display.LoadPrefab(View.ImagePrefab);
                var resourcePos = resourceGo.transform.localPosition;
                // A copy of the loaded prefab is placed under ResourcePlace with unit scale and
                // the prefab's own local position, and its particle systems are started.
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

            var price = (PriceView)FactoryManager.Instance.Build<StateManager, assets.framework.models.prices.IPrice>(typeof(PriceView), _action.Price.Type, StateManager, _action.Price);
            PriceLabel.text = price.Amount.ToString();
            // When the price icon has no content entry, the sprite is hidden instead of being
            // looked up.
            if (StateManager.Views.ContentsView.Exist(price.IconSmall))
            {
                var resourcePriceView = StateManager.Views.ContentsView[price.IconSmall];
                PriceSprite.atlas = StateManager.Display.LoadAtlas(resourcePriceView);
                PriceSprite.spriteName = resourcePriceView.Sprite;
            }
            else
                PriceSprite.enabled = false;
        }

        public override void OnBuyResource(GameObject go)
        {
            base.OnBuyResource(go);
            // If the requirement fails, nothing happens after the base call. If the price fails,
            // the listener is told and the action is not made. Otherwise the collider is turned
            // off before Make, so the item takes no further clicks.
            if (_action.Requirement.Check())
            {
                if (!_action.Price.Check())
                {
                    if (OnPriceNotCheck != null)
                        OnPriceNotCheck();
                    return;
                }
                ItemCollider.enabled = false;
                _action.Make();
                Animate();
            }

        }

        /// <summary>
        /// Each later test overwrites the format string, so only the largest nonzero unit and the
        /// one below it are shown. For example, 3700 s gives 1 hour and 1 minute, formatted as
        /// hours then minutes with localized letters. Placeholders {0}..{3} take the TimeSpan's
        /// days, hours, minutes and seconds.
        /// </summary>
        private String GetTitleShieldTime(Int64 seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            string timeStamp = "{3}" + Localization.Get("s") + ".";
            if (t.Minutes > 0)
                timeStamp = "{2}" + Localization.Get("m") + ". " + (t.Seconds == 0 ? string.Empty : "{3}" + Localization.Get("s") + ".");
            if (t.Hours > 0)
                timeStamp = "{1}" + Localization.Get("h") + ". " + (t.Minutes == 0 ? string.Empty : "{2}" + Localization.Get("m") + ".");
            if (t.Days > 0)
            {
                string g;
                var str = t.Days.ToString();
                // The last decimal digit of the day count picks one of three localized day words:
                // 1 uses day_1, 2–4 use day_4, and others use day_5. For example, 21 days uses
                // day_1 and 12 uses day_4.
                var s = int.Parse(str.Substring(str.Length - 1, 1));
                if (s == 1)
                {
                    g = Localization.Get("ui-day_1");
                }
                else if (s > 1 && s < 5)
                {
                    g = Localization.Get("ui-day_4");
                }
                else
                {
                    g = Localization.Get("ui-day_5");
                }
                timeStamp = "{0} " + g + (t.Hours == 0 ? string.Empty : "{1}" + Localization.Get("h") + ".");
            }

            return string.Format(timeStamp, t.Days, t.Hours, t.Minutes, t.Seconds);
        }

        /// <summary>
        /// Same unit selection as GetTitleShieldTime, but days get the short localized "d" suffix;
        /// this text is used for the cooldown label and the countdown dialog.
        /// </summary>
        private string GetShieldTime(long seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            string timeStamp = "{3}" + Localization.Get("s") + ".";
            if (t.Minutes > 0)
                timeStamp = "{2}" + Localization.Get("m") + ". " + (t.Seconds == 0 ? string.Empty : "{3}" + Localization.Get("s") + ".");
            if (t.Hours > 0)
                timeStamp = "{1}" + Localization.Get("h") + ". " + (t.Minutes == 0 ? string.Empty : "{2}" + Localization.Get("m") + ".");
            if (t.Days > 0)
                timeStamp = "{0}" + Localization.Get("d") + ". " + (t.Hours == 0 ? string.Empty : "{1}" + Localization.Get("h") + ".");

            return string.Format(timeStamp, t.Days, t.Hours, t.Minutes, t.Seconds);
        }

        public void Update()
        {
            if (View != null && View.Category == "shield")
            {
                //update shild timer
                var secunds = StateManager.Player.TimeResources["shield_cooldown"].Amount - (int)assets.framework.models.time.TimeValue.GetUnixTime();
                // Only a negative value ends the countdown, and the fade then stays only if the
                // requirement fails. A value of 0 still shows the dialog, formatted as zero
                // seconds.
                if (secunds < 0)
                {
                    if (_action.Requirement.Check())
                    {
                        _dialogFade.SetActive(false);
                        Fade.SetActive(false);
                    }
                    else
                    {
                        _dialogFade.SetActive(false);
                        Fade.SetActive(true);
                    }
                }
                else
                {
                    _dialogFade.SetActive(true);
                    _dialogFadeTitle.text = Localization.Get("ui-cooldown");
                    _dialogFadeText.text = GetShieldTime(secunds);
                    Fade.SetActive(true);
                }
            }
        }
    }
}
