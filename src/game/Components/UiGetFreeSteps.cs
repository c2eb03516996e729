/*
 * Offers the player a free booster during a match3 level in return for sending a thank-you request
 * to one friend picked at random from the players list that GetFreeSteps returns. Init picks the
 * first free, visible UI booster, subscribes to the made event of its premium action, builds the
 * get button and hooks the field model's endTurn, changeSteps and gameover events. After each turn
 * Show decides whether to display the panel and, if it shows it anew, picks a friend and loads
 * their avatar. A get click fetches the player's social info and opens a box request. Success
 * saves the friend and makes the action, whose made event activates the booster. Error or cancel
 * drops that friend and picks another.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using Assets.framework.models.social_connect;
using Assets.framework.social.requests.responses;
using Assets.game.logger;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.modelsView.social;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Widgets;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.game.Components
{
    /// <summary>
    /// Its public fields are scene references. Init must run before the field model raises any of
    /// the hooked events, because Show needs _inited and the booster chosen in Init.
    /// </summary>
    internal class UiGetFreeSteps : MonoBehaviour
    {
        public GameObject Panel;
        public GameObject GetButtonPlace;
        public GameObject AvatarPlace;
        public GameObject GetDialogGo;
        /// <summary>
        /// Its size is 450x700 while the dialog is open and 450x350 after it closes.
        /// </summary>
        public UIWidget TriggerOver;
        /// <summary>
        /// This object is active only while the dialog is open.
        /// </summary>
        public GameObject TriggerOut;
        public Animator BubbleAnimator;
        public Animator DialogAnimator;
        private FieldView _field;
        private StateManager _stateManager;
        /// <summary>
        /// This is true while the panel is visible. It keeps Show from re-picking a friend on every
        /// turn and keeps Hide from replaying the disappear animation.
        /// </summary>
        private bool _isShow;
        private bool _isDialogShow;
        /// <summary>
        /// A tap sets this flag, and hover-over then does nothing until a hover-out clears it, so a
        /// tap-opened dialog is controlled by taps only.
        /// </summary>
        private bool _isTapClick;
        private bool _inited;
        private GetFreeSteps _freeSteps;
        private BoosterMatch3View _boosterFreeView;
        private Action _boosterFreeAction;
        /// <summary>
        /// OnGetClick sets this flag, and error or cancel clears it. It blocks a second request
        /// while one is pending. It also limits OnBoosterMadeFree to made events that follow a
        /// click.
        /// </summary>
        private bool _isContinueFreeClicked;
        private string _friendId;
        private UiAvatarView _avatarView;
        private SocialAuth.ISocialInfo _dataFriend;
        /// <summary>
        /// This holds the candidate friends. Each declined friend is removed, the list is refilled
        /// from GetFreeSteps when it empties, and Show reloads it every turn.
        /// </summary>
        private List<SocialAuth.ISocialInfo> _users;

        /// <summary>
        /// Creates and initialises the GetFreeSteps helper and hides the panel and hover-out
        /// trigger. It attaches the model events, selects the free booster and builds the get
        /// button. It sets _inited last.
        /// </summary>
        public void Init(StateManager stateManager, FieldView field)
        {
            _stateManager = stateManager;

            _freeSteps = new GetFreeSteps();
            _freeSteps.Init(_stateManager);

            this._field = field;
            Panel.SetActive(false);
            TriggerOut.SetActive(false);
            // This relies on _field being assigned just above. If the field or its model is null,
            // no events are attached and the panel never appears.
            AttachEvents();

            IList<string> boosters = this._field.Model.BattleView.Boosters;
            List<BoosterMatch3View> freeBoosters = new List<BoosterMatch3View>();
            // A booster counts as visible only if every action it names (use, buy, premium use)
            // passes its requirement. For example, if the use action passes but the buy action
            // fails, the booster is hidden.
            foreach (string boosterId in boosters)
            {
                BoosterMatch3View boosterView = _stateManager.Views.Match3View.BoosterMatch3View[boosterId];
                bool isVisible = true;
                if (!string.IsNullOrEmpty(boosterView.UseAction))
                {
                    Action action = _stateManager.Player.Actions[boosterView.UseAction];
                    if (!action.Requirement.Check())
                    {
                        isVisible = false; 
                    }
                }
                if (!string.IsNullOrEmpty(boosterView.BuyAction))
                {
                    Action action = _stateManager.Player.Actions[boosterView.BuyAction];
                    if (!action.Requirement.Check())
                    {
                        isVisible = false;
                    }
                }
                if (!string.IsNullOrEmpty(boosterView.UsePremiumAction))
                {
                    Action action = _stateManager.Player.Actions[boosterView.UsePremiumAction];
                    if (!action.Requirement.Check())
                    {
                        isVisible = false;
                    }
                }

                // Only UI boosters that are both visible and marked free are candidates.
                if (boosterView.IsUiBooster)
                {
                    if (isVisible && boosterView.IsFree)
                    {
                        freeBoosters.Add(boosterView);
                    }
                }

            }

            // Only the first candidate in BattleView order is used. With no candidates
            // _boosterFreeView stays null, and Show always hides the panel.
            if (freeBoosters.Count > 0)
            {
                _boosterFreeView = freeBoosters[0];
                
                // This premium-use action is the one made after a successful request.
                _boosterFreeAction = _stateManager.Player.Actions[_boosterFreeView.UsePremiumAction];
                // The handler fires whenever this action is made. OnBoosterMadeFree ignores made
                // events that do not follow a get click.
                _boosterFreeAction.Event.Attach(_boosterFreeAction.ActionEvent.made, OnBoosterMadeFree, "*UiLooseController -> OnContinueClicked");
            }

            var buttonPlacer = GetButtonPlace.GetComponent<ButtonPlacer>();
            // The prefab name is built from the placer's size and type, as "button_" + size + "_"
            // + type.
            var button = _stateManager.Display.AddChild(GetButtonPlace, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            var continueButtonController = button.GetComponent<UiButtonTextController>();
            continueButtonController.Init(_stateManager, buttonPlacer);
            continueButtonController.TextLabel.text = Localization.Get("ui-achievements_get_award_btn");
            UIEventListener.Get(button).onClickCustom += go => OnGetClick();
            _inited = true;
        }

        /// <summary>
        /// Activates the free booster only when the made event follows a get click.
        /// </summary>
        private void OnBoosterMadeFree(CoreParams cp, IModelParams modelParams)
        {
            if (_isContinueFreeClicked)
            {
                BoosterMade(_boosterFreeView);
            }

        }
        /// <summary>
        /// Reads the booster's config node by id from the match3 repository's "boosters" node. It
        /// builds a BoosterMatch3 through the factory, keyed by the node's "type" string. If the
        /// view names an effect, it plays that effect on the field with the booster and a "ui" flag
        /// in its parameters. It then activates the booster with an empty list.
        /// </summary>
        private void BoosterMade(BoosterMatch3View boosterView)
        {
            RawNode boostersNode = _stateManager.Player.Match3Repository.GetNode("boosters");
            RawNode node = boostersNode.GetNode(boosterView.Id);

            string type = node.GetString("type");
            BoosterMatch3 boosterMatch3 = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), type, _field.Model, boosterView.Id, node, _field.Model.User); 
            if (!string.IsNullOrEmpty(boosterView.Effect))
            {
                AnimationView animationView = _stateManager.Display.AddChild(_field.ElementsRoot, boosterView.Effect, false).GetComponent<AnimationView>();
                animationView.Init(_stateManager, new Dictionary<string, object>
                        {
                            { "booster_match3", boosterMatch3 }, { "ui", true }
                        });
                animationView.Play();
            }
            boosterMatch3.Activate(new List<int>());
        }

        private void ShowDialog()
        {
            // The dialog opens only while the field accepts input and is not already open.
            if (!_field.ControlEnabled || _isDialogShow)
                return;
            
            _isDialogShow = true;
            TriggerOver.height = 700;
            TriggerOver.width = 450;
            TriggerOut.SetActive(true);
            DialogAnimator.SetTrigger("Appear");
        }

        private void HideDialog()
        {
            if (!_isDialogShow) 
                return;
            _isDialogShow = false;
            TriggerOver.height = 350;
            TriggerOver.width = 450;
            TriggerOut.SetActive(false);
            DialogAnimator.SetTrigger("Disappear");
        }

        /// <summary>
        /// Hover opens the dialog only when the last interaction was not a tap.
        /// </summary>
        public void OnHoverOver()
        {
            if (_isTapClick) return;
            ShowDialog();
        }

        /// <summary>
        /// Leaving the area always closes the dialog and ends tap mode.
        /// </summary>
        public void OnHoverOut()
        {
            _isTapClick = false;
            HideDialog();
        }

        /// <summary>
        /// A tap toggles the dialog and switches to tap mode, so hover-over no longer reopens it.
        /// </summary>
        public void OnTapClick()
        {
            _isTapClick = true;
            if (_isDialogShow)
            {
                HideDialog();
            }
            else
            {
                ShowDialog();
            }
        }

        /// <summary>
        /// Ignored while a request is pending or before Show has picked a friend. Fullscreen is
        /// switched to windowed at the current size before the social dialog opens. The player's
        /// own social data is then fetched asynchronously.
        /// </summary>
        public void OnGetClick()
        {
            if (_isContinueFreeClicked || string.IsNullOrEmpty(_friendId)) return;
            _isContinueFreeClicked = true;
            if (Screen.fullScreen)
                Screen.SetResolution(Screen.width, Screen.height, false);
            _stateManager.AllUsers.Get(_stateManager.Service.Uid, OnPlayerSocialLoaded);
        }

        /// <summary>
        /// If the data arrives null, nothing happens and _isContinueFreeClicked stays set, so later
        /// clicks are ignored.
        /// </summary>
        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            if (_stateManager == null) return;
            if (socialConnect == null)
            {
                 return;
            }
            // Takes the player's info for the active social service type.
            var socialInfo = socialConnect.Data[_stateManager.SocialServices.SocialService.Type];
            List<string> fids = new List<string>();
            fids.Add(_friendId);
            // Sends a box request to exactly one friend using the "thanks_for_moves_box_request"
            // attachment. The outcome arrives through OnSuccess, OnError or OnCancel.
            _stateManager.SocialServices.SocialService.ShowBoxRequest(socialInfo, fids, _stateManager.Views.SocialAttachments["thanks_for_moves_box_request"], OnSuccess, OnError, OnCancel);
        }

        /// <summary>
        /// Records the friend through Save. If the action's requirement and price both pass, it
        /// makes the action, whose made event activates the booster because the click flag is still
        /// set, and the component destroys itself. Otherwise nothing further happens.
        /// </summary>
        private void OnSuccess(IRequestResponse obj)
        {
            _freeSteps.Save(_friendId);
            if (_boosterFreeAction.Requirement.Check() && _boosterFreeAction.Price.Check())
            {
                _boosterFreeAction.Make();
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Clears the click flag so the player can try again, then offers a different friend.
        /// </summary>
        private void OnError(string obj)
        {
            GameLogger.Log("OnError :" + obj);
            _isContinueFreeClicked = false;
            LoadNewUser();
        }

        private void OnCancel(string obj)
        {
            GameLogger.Log("OnCancel :" + obj);
            _isContinueFreeClicked = false; 
            LoadNewUser();
        }

        /// <summary>
        /// Removes the friend who failed or declined and picks a random replacement. Random.Range
        /// with ints excludes the upper bound, so three users left give an index from 0 to 2. When
        /// the list empties, it is refilled from GetFreeSteps. The avatar loads straight from the
        /// info's photo URL.
        /// </summary>
        private void LoadNewUser()
        {
            _users.Remove(_dataFriend);

            if (_users.Count == 0)
            {
                _users = _freeSteps.GetPlayers();
            }
            _dataFriend = _users[Random.Range(0, _users.Count)];
            _friendId = _dataFriend.Uid;
            _avatarView.Load(_dataFriend.PhotUrl);
        }

        /// <summary>
        /// This is an event handler, and it is also called directly with null arguments.
        /// </summary>
        private void Hide(CoreParams cp, IModelParams modelParams)
        {
            if (!_isShow) return;
            _isShow = false;
            BubbleAnimator.SetTrigger("Disappear");
            Panel.SetActive(false);
        }

        /// <summary>
        /// Runs at each end of turn. A met victory condition hides the panel. Otherwise the panel
        /// needs all of the following: a free booster, a game type other than Time, the free
        /// booster still unused, no game over, 1 to 5 steps left, a finished Init, a passing
        /// GetFreeSteps.Check and at least one candidate. For example, 6 steps left hides the panel
        /// and 5 shows it.
        /// </summary>
        private void Show(CoreParams cp, IModelParams modelParams)
        {
            _users = _freeSteps.GetPlayers();
            if (_field.Model.VictoryCondition(_field.Model))
            {
                Hide(null, null);
                return;
            }
            if (_boosterFreeView != null
                && _field.Model.GameType != GameTypes.Time
                && !_field.Model.IsUsedFreeBooster
                && !_field.IsGameOver
                && _field.Model.Steps < 6
                && _field.Model.Steps > 0 
                && _inited
                && _freeSteps.Check() 
                && _users.Count > 0)
            {
                // When the panel is already visible, the friend chosen earlier is kept.
                if (_isShow) return;
                _isShow = true;
                Panel.SetActive(true);
                BubbleAnimator.SetTrigger("Appear");

                _dataFriend = _users[Random.Range(0, _users.Count)];
                _friendId = _dataFriend.Uid;
                // A new avatar view is created each time the panel goes from hidden to shown.
                _avatarView = _stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
                _avatarView.Init(_stateManager, 100, 100, false, 64);
                
                // The friend's social data loads asynchronously, and OnUserLoaded sets the photo.
                _stateManager.AllUsers.Get(_friendId, OnUserLoaded);

            }
            else
            {
                Hide(null, null);
            }
        }


        private void OnUserLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }
            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }


        }

        /// <summary>
        /// Once the model records the free booster as used, the component destroys itself.
        /// </summary>
        private void ChangeSteps(CoreParams arg1, IModelParams arg2)
        {
            if (_field.Model.IsUsedFreeBooster)
            {
                Destroy(gameObject);
            }
        }

        private void AttachEvents()
        {
            if (_field == null || _field.Model == null) return;
            _field.Model.Event.Attach(_field.Model.Match3MapEvent.endTurn, Show, "uiPvEScreenView -> Init");
            _field.Model.Event.Attach(_field.Model.Match3MapEvent.changeSteps, ChangeSteps, "uiPvEScreenView -> Init");
            _field.Model.Event.Attach(_field.Model.Match3MapEvent.gameover, Hide, "uiPvEScreenView -> Init");
        }

        /// <summary>
        /// Public so an owner can unhook everything before the object is destroyed. It also runs
        /// from OnDestroy.
        /// </summary>
        public void DetachEvents()
        {
            if(_boosterFreeAction != null)
                _boosterFreeAction.Event.Detach(_boosterFreeAction.ActionEvent.made, OnBoosterMadeFree);

            if (_field == null || _field.Model == null) return;
            _field.Model.Event.Detach(_field.Model.Match3MapEvent.endTurn, Show);
            _field.Model.Event.Detach(_field.Model.Match3MapEvent.gameover, Hide);
            _field.Model.Event.Detach(_field.Model.Match3MapEvent.changeSteps, ChangeSteps);
        }

        /// <summary>
        /// Drops pending AllUsers callbacks so they are not invoked on a destroyed component, then
        /// detaches the events.
        /// </summary>
        private void OnDestroy()
        {
            if (_stateManager != null)
            {
                _stateManager.AllUsers.RemoveCallback(_stateManager.Service.Uid, OnPlayerSocialLoaded);
                _stateManager.AllUsers.RemoveCallback(_friendId, OnUserLoaded);
            }
            DetachEvents();
        }
    }
}
