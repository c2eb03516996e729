/*
 * Shows one static resource's icon, amount, optional progress bar and player name. It keeps the
 * amount label up to date by subscribing to the resource's changed event. Init looks up the
 * resource's view data by id and loads the icon atlas asynchronously. It also asks AllUsers for
 * the player's own profile for the name label, and subscribes to daily bonus and action events
 * that drive the buy button animation and the connect object. OnDestroy undoes those
 * subscriptions. The buy button opens a transactions dialog, which points at the daily bonus when
 * one is claimable.
 */
using System;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.framework;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using assets.framework.core.events;
using assets.framework.models.resources.staticResources;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad
{
    public class UiStaticResourceView : UiResourceView
    {
        #region Components

        public UILabel NameLabel;
        public GameObject ConnectToFacebookObject;

        #endregion

        #region Link

        private StaticResource _staticResource;
        private ResourceView _resourceView;
        protected int Maximum;

        /// <summary>
        /// When set, the label shows this fixed amount instead of the resource's own amount.
        /// </summary>
        private int? _enemyResourceAmount;

        #endregion

        #region Init

        public void Init(StateManager stateManager, StaticResource staticResource, int? enemyResourceAmount = null, bool showProgress = true, bool showName = true, bool showConnectObject = false)
        {
            base.Init(stateManager);

            _staticResource = staticResource;
            _enemyResourceAmount = enemyResourceAmount;

            _resourceView = stateManager.Views.StaticResourcesView[_staticResource.Id];
            ContentView contentView = stateManager.Views.ContentsView[_resourceView.IconMedium];

            // Tooltip keys are applied only when present, so empty entries leave the tooltip
            // unchanged.
            if (!String.IsNullOrEmpty(_resourceView.StoreCaptionText))
            {
                Tooltip.SetTitleKey(_resourceView.StoreCaptionText);
            }
            if (!String.IsNullOrEmpty(_resourceView.StoreCaptionDescription))
            {
                Tooltip.SetTextKey(_resourceView.StoreCaptionDescription);
            }

            BuyButtonPlacer.SetActive(_resourceView.Buyable);

            // The atlas arrives through a callback, so the icon stays unset until the asset has
            // loaded; the captured contentView supplies the sprite name.
            AssetManager.LoadAsset(contentView.Atlas, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), (obj) =>
            {
                GameObject itemsButtonAtlas = obj as GameObject;
                IconSprite.atlas = itemsButtonAtlas.GetComponent<UIAtlas>();
                IconSprite.spriteName = contentView.Sprite;
            });

            // The label is reset before the progress bar is built, because the bar is given
            // AmountLabel; UpdateLabel then writes the real value.
            AmountLabel.text = "0";

            if (showProgress)
            {
                InitProgressBar();
            }

            UpdateLabel();

            if (NameLabel != null)
            {
                if (showName)
                {
                    // OnPlayerLoaded runs at once if the player's own profile is cached, otherwise
                    // when AllUsers receives it; OnDestroy removes the pending callback.
                    stateManager.AllUsers.Get(_stateManager.Service.Uid, OnPlayerLoaded);
                }
            }

            staticResource.Event.Attach(staticResource.ResourceEvent.changed, OnResourceAmountChanged, "*UiStaticResourceView -> Init");
            // The buy button flashes if at least one daily bonus has both its requirement and its
            // price met; GetDailyBonus sets it back to Default once a bonus is made.
            foreach (var spawnAction in _stateManager.Player.DailyBonus)
            {
                if (spawnAction.Value.Requirement.Check() && spawnAction.Value.Price.Check())
                {
                    BuyButton.GetComponent<Animator>().SetTrigger("Flashing");
                    break;
                }
            }

            if (ConnectToFacebookObject != null)
            {
                // The connect object is shown only while the connect_to_fb action is available,
                // and then only if showConnectObject asks for it; OnActionMake hides it once that
                // action is made.
                if (_stateManager.Player.Actions["connect_to_fb"].Requirement.Check())
                {
                    ConnectToFacebookObject.SetActive(showConnectObject);
                    UIEventListener.Get(ConnectToFacebookObject).onClickCustom += OnConnectToFacebookClicked;
                    stateManager.Player.Actions.Event.Attach(stateManager.Player.Actions.ActionEvent.made, OnActionMake,
                        "UiStaticResourceView->Init");                    
                }
                else
                {
                    ConnectToFacebookObject.SetActive(false);
                }
            }
            stateManager.Player.DailyBonus.Event.Attach(stateManager.Player.DailyBonus.ActionEvent.made, GetDailyBonus, "UiStaticResourceView->Init");
        }

        private void OnActionMake(CoreParams coreParams, IModelParams modelParams)
        {
            // Every action made raises this event, so the action's id picks out connect_to_fb; the
            // handler then detaches itself, since the object stays hidden from then on.
            if (coreParams.stack.GetSelf<Assets.framework.models.actions.Action>().Id == "connect_to_fb")
            {
                ConnectToFacebookObject.SetActive(false);
                _stateManager.Player.Actions.Event.Detach(_stateManager.Player.Actions.ActionEvent.made, OnActionMake);
            }
        }

        private void OnConnectToFacebookClicked(GameObject go)
        {
            _stateManager.Display.ShowDialog("UIInviteToFBView", null, null);
        }

        private void GetDailyBonus(CoreParams coreParams, IModelParams modelParams)
        {
            BuyButton.GetComponent<Animator>().SetTrigger("Default");
        }
        private void OnPlayerLoaded(framework.models.social_connect.SocialConnect socialConnect)
        {
            if (NameLabel == null || socialConnect == null)
                return;

            NameLabel.text = socialConnect.SocialInfo.Name;
        }

        protected virtual void InitProgressBar()
        {
            // Views without a progress placer show only the label.
            if (ProgressPlacer == null)
            {
                return;
            }
            GameObject barObject = _stateManager.Display.AddChild(ProgressPlacer.gameObject, "progress_bar", true);
            Progress = barObject.GetComponent<ResourceProgress.Progress>();
            // The bar gets a range of 0 to 10, the placer's width and the amount label.
            Progress.Init(_stateManager, ProgressForegroundType.Orange, ProgressDirection.Right, 0, 10, ProgressPlacer.width, AmountLabel);
        }
        private void UpdateLabel()
        {
            // A given enemy amount always wins, so a change to the player's resource re-runs this
            // without changing what is shown.
            if (!_enemyResourceAmount.HasValue)
                AmountLabel.text = GameHelper.GetDigitString(_staticResource.Amount);
            else
                AmountLabel.text = GameHelper.GetDigitString(_enemyResourceAmount.Value);
        }

        private void OnResourceAmountChanged(CoreParams cp, IModelParams modelParams)
        {
            UpdateLabel();
        }

        #endregion

        private void OnDestroy()
        {
            // A null state manager means Init never ran, so there is nothing to detach.
            if (_stateManager != null)
            {
                _stateManager.AllUsers.RemoveCallback(_stateManager.Service.Uid, OnPlayerLoaded);
                _stateManager.Player.DailyBonus.Event.Detach(_stateManager.Player.DailyBonus.ActionEvent.made, GetDailyBonus);
                _stateManager.Player.Actions.Event.Detach(_stateManager.Player.Actions.ActionEvent.made, OnActionMake);
            }

            // _staticResource is set only in Init, so this null check guards the same case.
            if (_staticResource == null)
                return;

            _staticResource.Event.Detach(_staticResource.ResourceEvent.changed, OnResourceAmountChanged);
        }
        protected override void OnBuyClicked(GameObject go)
        {
            ResourceView resView = null;
            // If any daily bonus is claimable, the dialog opens on the daily resource view instead
            // of this resource's own view; ScreenInfo.IsMobile picks the dialog variant.
            foreach (var spawnAction in _stateManager.Player.DailyBonus)
            {
                if (spawnAction.Value.Requirement.Check() && spawnAction.Value.Price.Check())
                {
                    resView = _stateManager.Views.StaticResourcesView["daily"];
                    break;
                }
            }

            _stateManager.Display.ShowDialog(
                !ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile",
                new Dictionary<string, object>
                {
                    {"resourceView", resView == null ? _resourceView.Id : resView.Id},
                    {"manualLaunch", true}
                });
        }
        private void OnEnable()
        {
            if (transform.parent != null)
            {
                // When the view is enabled again, a parent UIGrid is asked to reposition its
                // children so that the grid includes this view again.
                UIGrid grid = transform.parent.gameObject.GetComponent<UIGrid>();
                if (grid != null)
                {
                    grid.Reposition();
                }
            }
        }
    }

}
