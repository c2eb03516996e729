/*
 * Drives a button that starts a PvP match or a friend visit through a FindFriendController built
 * in Init. Init wires the controller's failure events to release a click lock and reads once
 * whether the PvP requirement is met. It then refreshes the locked sign and the price display.
 * OnButtonClick chooses tutorial, PvP or locked-dialog handling and sets _buttonLock, so further
 * clicks are ignored until a failure event, a closed dialog or a branch that shows nothing clears
 * it. Subclasses override OnPvPButtonClick and OnFindMatchClicked to change what a click finally
 * does.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.framework.models.heroes;
using Assets.framework.models.map;
using Assets.game.Components;
using Assets.game.views.Prices.SetAmount;
using Assets.game.stateManager.display;
using UnityEngine;
using assets.framework.core.factories;


namespace Assets.game.views.Buttons
{
    public class UiGetFriendButtonView : MonoBehaviour
    {
        public FindFriendController GetFriend;
        public UILabel PvpPriceAmount;
        public UISprite PvpPriceIcon;
        public GameObject PvpLockedSign;
        /// <summary>
        /// Stays false until Init finishes, and OnButtonClick ignores clicks until then.
        /// </summary>
        protected bool Inited;
        protected stateManager.StateManager StateManager;
        private bool _pvpAvailable;
        private bool _showPrice;
        /// <summary>
        /// Set when a click is accepted. It is cleared by the controller's failure events, by
        /// closing a dialog the click opened, or by branches that show nothing.
        /// </summary>
        protected bool _buttonLock = false;

        /// <summary>
        /// Forwards to the controller. It reads false and ignores writes until Init has created the
        /// controller.
        /// </summary>
        public bool IsTutorial
        {
            get
            {
                return GetFriend != null && GetFriend.IsTutorial;
            }
            set
            {
                if (GetFriend != null)
                {
                    GetFriend.IsTutorial = value;
                }
            }
        }

        public bool DoCheckRequrement { get; set; }

        private stateManager.StateManager _stateManager;

        public Action OnShowTavern;


        /// <summary>
        /// Must run before clicks are handled. The PvP availability is read only here, so
        /// RefreshPvpLockedSign and OnButtonClick keep using this value until Init runs again.
        /// </summary>
        public virtual void Init(stateManager.StateManager stateManager, string friendId = "", Hero hero = null, bool test = false, bool showPrice = true)
        {
            _stateManager = stateManager;
            _showPrice = showPrice;
            GetFriend = new FindFriendController(_stateManager, friendId, hero, test);
            StateManager = stateManager;
            // A failed requirement check plays the error animation, which also releases the lock.
            // Failed shield or price checks release the lock without any animation.
            GetFriend.OnRequirementCheckFalse += AnimationError;
            GetFriend.OnShieldCheckFalse += () =>
            {
                _buttonLock = false;
            };
            GetFriend.OnPriceCheckFalse += () =>
            {
                _buttonLock = false;
            };

            _pvpAvailable = StateManager.Player.CurrentPvP.Requirement.Check();
            RefreshPvpLockedSign();
            SetPvPPrice();
            Inited = true;
        }

        /// <summary>
        /// During the tutorial the locked sign is hidden and the button stays blue whatever the
        /// requirement says. The button colour is only changed while the battle selection settings
        /// entry is active, and that path expects a UiButtonController on the same object.
        /// </summary>
        public void RefreshPvpLockedSign()
        {
            if (PvpLockedSign == null)
            {
                return;
            }
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                PvpLockedSign.SetActive(false);
            }
            else
            {
                PvpLockedSign.SetActive(!_pvpAvailable);
            }
            if (StateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
            {
                var button = GetComponent<UiButtonController>();

                if (_stateManager.TutorialDirector.IsEnabled || _pvpAvailable)
                {
                    button.ChangeState(ButtonColor.Blue);
                }
                else
                {
                    button.ChangeState(ButtonColor.Inactive);
                }
            }
        }

        private void OnDestroy()
        {
            if (GetFriend != null)
            {
                GetFriend.Destroy();
            }
            StopAllCoroutines();
        }

        private void AnimationError()
        {
            _buttonLock = false;
            Animator animator = gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Error");
            }
        }

        /// <summary>
        /// The price takes as input the largest numeric Level.Id among the townhall entries of
        /// builder map "0". For ids "1", "3" and "2" the value 3 is passed to the price calculator.
        /// An id that is not an integer makes int.Parse throw.
        /// </summary>
        public void SetPvPPrice()
        {
            if (_showPrice)
            {
                var townHallLevelMax = 0;
                var builderMap = StateManager.Player.BuilderMaps["0"];
                var buildingTemplate = builderMap.Buildings["townhall"];
                foreach (var levels in buildingTemplate.GetCollection())
                {
                    var building = (Building)levels.Value;
                    var tName = int.Parse(building.Level.Id);
                    if (tName > townHallLevelMax)
                    {
                        townHallLevelMax = tName;
                    }
                }
                // The amount and icon are filled in only when both widgets exist. With only the
                // amount label present, the label is enabled but its text is left unchanged.
                if (PvpPriceAmount != null)
                {
                    PvpPriceAmount.enabled = true;

                    if (PvpPriceIcon != null)
                    {
                        PvpPriceIcon.enabled = true;
                        // The factory builds a price view only to look up its small icon id, which
                        // ContentsView maps to a sprite name.
                        var sprite = (SetAmountPriceView)FactoryManager.Instance.Build<stateManager.StateManager, assets.framework.models.prices.SetAmountPrice>(typeof(SetAmountPriceView), StateManager.Player.CurrentPvP.PriceGet.Price.Type, StateManager, StateManager.Player.CurrentPvP.PriceGet.Price);
                        var amount = StateManager.Player.CurrentPvP.PriceGet.Calculator.Number(townHallLevelMax);
                        PvpPriceAmount.text = amount.ToString();
                        PvpPriceIcon.spriteName = StateManager.Views.ContentsView[sprite.IconSmall].Sprite;
                    }
                }
            }
            else
            {
                if (PvpPriceAmount != null)
                {
                    PvpPriceAmount.enabled = false;
                }

                if (PvpPriceIcon != null)
                {
                    PvpPriceIcon.enabled = false;
                }

            }
        }

        public void OnButtonClick()
        {

            if (!Inited || _buttonLock)
            {
                return;
            }

            _buttonLock = true;

            // The order of checks matters. The tutorial bypasses the PvP requirement, an unlocked
            // player plays, and a locked player gets the locked dialog. On the battle selection
            // screen a locked player's click only releases the lock.
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                OnFindMatchClicked();
            }
            else if (_pvpAvailable)
            {
                OnPvPButtonClick();
            }
            else if (!StateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
            {
                var dialog = _stateManager.Display.ShowDialog("UIPvpLockedView");
                dialog.OnDestroyedDialog += () =>
                {
                    _buttonLock = false;
                };
            }
            else
            {
                _buttonLock = false;
            }
        }

        /// <summary>
        /// Without a hero, the click opens the tavern with the friend id and calls OnShowTavern
        /// once the tavern is shown. With a hero, the click goes straight to the match search.
        /// </summary>
        protected virtual void OnPvPButtonClick()
        {
            if (GetFriend.Hero == null)
            {
                // The tavern opens only when it is not already the current dialog. If it is,
                // nothing is shown and _buttonLock is released at once.
                if ((_stateManager.Display.CurrentDialog != null &&
                    _stateManager.Display.CurrentDialog.Id != "UITavern") || _stateManager.Display.CurrentDialog == null)
                {
                    var dialog =
                        StateManager.Display.ShowDialog("UITavern",
                            new Dictionary<string, object>
                            {
                                { "friend_id", GetFriend.FriendId }
                            });
                    dialog.OnDestroyedDialog += () =>
                    {
                        _buttonLock = false;
                    };
                    dialog.OnShow += () =>
                    {
                        if (OnShowTavern != null)
                            OnShowTavern();
                    };
                }
                else
                {
                    _buttonLock = false;
                }
            }
            else
            {
                OnFindMatchClicked();
            }
        }

        /// <summary>
        /// Releasing the lock after a search is left to the controller's failure events.
        /// </summary>
        protected virtual void OnFindMatchClicked()
        {
            GetFriend.FindMatch();
        }

    }

}
