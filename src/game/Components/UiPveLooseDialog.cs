/*
 * Shows the defeat dialog after a PvE match-3 battle is lost: it offers a retry, a way home and
 * the list of battle tasks, and a small component at the end plays a click animation on a
 * character. Init reads the battle objects from Param, adjusts the layout when the "pvp_start_e"
 * version flag is on, then builds the buttons and the task rows. A retry click checks the battle's
 * price. If the player can't pay, it opens a helper dialog; if they can, it queues Retry to run
 * once this dialog is destroyed and hides it. The home and close buttons go through OnOkClicked,
 * which fails the map and picks the next screen or tutorial comic.
 */
#region

using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.prices;
using assets.framework.models.resources.limitedResources;
using Assets.game;
using Assets.game.match3.model;
using Assets.game.models;
using Assets.game.models.tasks;
using Assets.game.modelsView.content;
using Assets.game.modelsView.pve_maps.zones;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using Assets.game.views.Prices;
using UnityEngine;

#endregion

namespace Assets.game.Components
{
    public class UiPveLooseDialog : UiDialogController
    {
        public GameObject RetryButtonPlacer;
        public GameObject NextButtonPlacer;

        public UIGrid TargetGrid;
        public GameObject TaskItemPrefab;

        public GameObject TasksObject;
        public GameObject NotDoneLabel;
        public GameObject HeartObject;

        private PveMap _pveMap;
        private Zone _zone;
        private PveBattle _pveBattle;
        private BattleView _pveBattleView;
        private Match3Map _map;

        private UiBattleScreenView _parentScreen;
        /// <summary>
        /// When true, the map is not failed again in OnOkClicked or Retry.
        /// </summary>
        private bool _isForcibly;
        /// <summary>
        /// Blocks repeated retry clicks; it is cleared again when a helper dialog opened by a
        /// failed price check closes, so the player can try again.
        /// </summary>
        private bool _isRetryClicked;
        private bool _isOkClicked;

        protected override void Init()
        {
            base.Init();

            ClearWaitDialogs = true;

            // _map must be read first, because the battle view is taken from it a few lines below.
            _map = (Match3Map)Param["Match3Map"];

            // Copies the grid's layer onto the prefab so that task rows added to the grid land on
            // the grid's layer.
            if (TaskItemPrefab.layer != TargetGrid.gameObject.layer)
            {
                NGUITools.SetLayer(TaskItemPrefab, TargetGrid.gameObject.layer);
            }

            // "forcibly" is optional; a missing key counts as false.
            _isForcibly = Param.ContainsKey("forcibly") && (bool)Param["forcibly"];

            _pveMap = (PveMap)Param["pveMap"];
            _zone = (Zone)Param["zone"];
            _pveBattle = (PveBattle)Param["battle"];
            _pveBattleView = _map.BattleView;
            _parentScreen = (UiBattleScreenView)Param["parent_screen"];

	        HeadLabel.text = Localization.Get("ui-defeat");

            // Under this flag the tasks block moves up 100 units and the retry button up 40,
            // taking the space left by the hidden "not done" label and heart.
            if(StateManager.Player.Versions.Check("pvp_start_e"))
	        {
				TasksObject.transform.localPosition = TasksObject.transform.localPosition + 
					new Vector3(0, (float)100);
				RetryButtonPlacer.transform.localPosition = RetryButtonPlacer.transform.localPosition +
					new Vector3(0, (float)40);
				NotDoneLabel.SetActive(false);
				HeartObject.SetActive(false);
	        }

            InitButtons();
            InitTasks();	
        }

        /// <summary>
        /// Builds the retry button and, outside the tutorial, the home button. Both are added under
        /// their placer objects, and their prefab name is put together from the placer's size and
        /// type.
        /// </summary>
        private void InitButtons()
        {
		    if(!StateManager.Player.Versions.Check("pvp_start_e"))
		    {
		        var firstButtonPlacer = RetryButtonPlacer.GetComponent<ButtonPlacer>();
                var retryButton = StateManager.Display.AddChild(
                        RetryButtonPlacer,
                        "button_" + firstButtonPlacer.ButtonSize + "_" + firstButtonPlacer.ButtonType
                );
                var uiButtonTextController = retryButton.GetComponent<UiButtonTextController>();
                uiButtonTextController.Init(StateManager, firstButtonPlacer);
                uiButtonTextController.TextLabel.text = Localization.Get("ui-retry");
                UIEventListener.Get(retryButton).onClickCustom += OnRetryClicked;
		    }
		    else
	        {
		        // Under "pvp_start_e" the retry button is restyled as a large green text-and-price
		        // button, with the price icon and the start price amount on it.
		        var price = (PriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), _pveBattle.StartPrice.Type, StateManager, _pveBattle.StartPrice);

		        var firstButtonPlacer = RetryButtonPlacer.GetComponent<ButtonPlacer>();

		        firstButtonPlacer.ButtonColor = ButtonColor.Green;
		        firstButtonPlacer.ButtonType = ButtonType.TextPrice;
                firstButtonPlacer.ButtonSize = ButtonSize.Large;
                firstButtonPlacer.IconName = price.IconMedium;

                var retryButton = StateManager.Display.AddChild(RetryButtonPlacer, firstButtonPlacer.GetContentName())
                    .GetComponent<UiButtonIconTextController>();

		        retryButton.MiddleTextLabel.text = Localization.Get("ui-retry");
                retryButton.TextLabel.text = price.Amount.ToString();

                retryButton.Init(StateManager, firstButtonPlacer);

                UIEventListener.Get(retryButton.gameObject).onClickCustom += OnRetryClicked;
			}


            // The home button is left out while the tutorial director is enabled, so the player's
            // only way out is to retry or close.
            if (!StateManager.TutorialDirector.IsEnabled)
            {
				// The label matches the routing in OnHomeClicked: "go to map" while tutorial "2"
				// is unfinished under "pvp_start_c", otherwise "home".
				var buttonKey = StateManager.Player.Versions.Check("pvp_start_c") && !StateManager.Player.Tutorials["2"].IsCompleted() ? "ui-go_to_map" : "ui-home";

                var secondButtonPlacer = NextButtonPlacer.GetComponent<ButtonPlacer>();
                var homeButton = StateManager.Display.AddChild(
                        NextButtonPlacer,
                        "button_" + secondButtonPlacer.ButtonSize + "_" + secondButtonPlacer.ButtonType
                );
                var uiButtonTextController = homeButton.GetComponent<UiButtonTextController>();
                uiButtonTextController.Init(StateManager, secondButtonPlacer);
				uiButtonTextController.TextLabel.text = Localization.Get(buttonKey);
                UIEventListener.Get(homeButton).onClickCustom += OnHomeClicked;
            }
        }

        /// <summary>
        /// Adds one task row per map task, then repositions the grid once after all rows are in
        /// place.
        /// </summary>
        private void InitTasks()
        {
            foreach (var taskModel in _map.Tasks)
            {
                var taskItemGo = NGUITools.AddChild(TargetGrid.gameObject, TaskItemPrefab);
                var item = taskItemGo.GetComponent<UiResultTargetView>();
                item.Init(StateManager, taskModel);
            }
            TargetGrid.Reposition();
        }

        /// <summary>
        /// The retry button's pressed state is kept until a helper dialog closes or this dialog is
        /// destroyed.
        /// </summary>
        public void OnRetryClicked(GameObject go)
        {
            if (_isRetryClicked) return;
            _isRetryClicked = true;

            // Without the flag, the fail price is the one checked; if it can't be paid, the energy
            // dialog opens instead.
            if (!StateManager.Player.Versions.Check("pvp_start_e"))
            {
                if (!_pveBattle.FailPrice.Check())
                {
                    var uiNoEnergyDialog =
                        StateManager.Display.ShowDialog("UIPveEnergyDialog", null);
                    uiNoEnergyDialog.OnDestroyedDialog += () =>
                    {
                        _isRetryClicked = false;
                    };
                    return;
                }
            }
			else
			{
				// With the flag, the start price is checked instead, and it is read as a
				// requirement wrapped around a limited-resource price.
				if (!_pveBattle.StartPrice.Check())
				{
                    var retryPriceView = (RequirementPriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(RequirementPriceView), _pveBattle.StartPrice.Type, StateManager, _pveBattle.StartPrice);

					var price = _pveBattle.StartPrice as RequirementPrice;
				    var priceForResource = (LimitedResourcePrice) price.Price;
				    var resource = priceForResource.Resource();

					// Buying is offered only if the resource's capacity, maximum plus boost, can
					// hold the amount. For example, maximum 5 and boost 1 against an amount of 8
					// gives 6 < 8, so the storage warning is shown instead.
					if (resource.Maximum + resource.Boost >= retryPriceView.Amount)
				    {
					    var uiBuyBattleForCrystalsDialog = new UiBuyBattleForCrystalsDialog(StateManager, priceForResource.Path.PathResult.GetResult<LimitedResource>(), retryPriceView.Amount);
                        var dlg =
                            StateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object>() { { "dialogModel", uiBuyBattleForCrystalsDialog } });
						// After the player confirms, the price check runs again by calling this
						// method anew; the flag is cleared first so that call is not blocked.
						dlg.OnConfirmed += delegate(bool isConfirmed)
					    {
						    _isRetryClicked = false;
						    if (isConfirmed)
						    {
							    OnRetryClicked(null);
						    }
					    };
				    }
				    else
				    {
					    var dlg =
						    StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>()
					    {
							{"title", "ui-warning"},
							{"text", "ui-storages_too_small"},
							{"onlyYesButton", true},
							{"yesButtonText", "ui-continue"}
						});
                        dlg.OnDestroyedDialog += () =>
						{
							_isRetryClicked = false;
						};
					}
					return;
				}
			}

            // Retry is hooked to this dialog's own destruction, so it runs only after Hide has
            // torn the dialog down.
            OnDestroyedDialog += Retry;
            Hide();
        }

        public void SendAll()
        {
            StateManager.SocialServices.SocialService.ShowInviteBox();
        }
        /// <summary>
        /// Under "pvp_start_c", the map screen is chosen while tutorial "2" is unfinished and the
        /// main screen once it is done. Otherwise the "pve_start_a" flag makes the choice.
        /// </summary>
        private void OnHomeClicked(GameObject go)
        {

			if (StateManager.Player.Versions.Check("pvp_start_c"))
			{
				OnOkClicked(!StateManager.Player.Tutorials["2"].IsCompleted());
			}
			else
				OnOkClicked (StateManager.Player.Versions.Check ("pve_start_a"));
        }

        public override void OnCloseClicked(GameObject go)
        {
            OnOkClicked();
        }

        /// <summary>
        /// The isClose argument picks the map screen (true) or the main screen (false), but only
        /// when neither tutorial battle is pending. The _isOkClicked guard makes the first call the
        /// only one that acts.
        /// </summary>
        public void OnOkClicked(bool isClose = true)
        {
            if (_isOkClicked) return;
            _isOkClicked = true;
            // Records the loss only if the game was not won and the dialog was not opened
            // forcibly.
            if (!_map.GameVictory && !_isForcibly)
            {
                _map.Fail();
            }
			// While the tutorial runs, an unscored "tut_0" sends the player back through comic 1,
			// and an unscored "tut_1" through comic 2. In each case the tutorial screen loads the
			// comic's resources first, and the comic is shown from the screen callback with map 0,
			// its zone 0 and the matching battle and battle view.
			if (StateManager.TutorialDirector.IsEnabled && StateManager.Player.PveMaps["0"].Zones["0"].Battles["tut_0"].Score == 0)
			{
				var battle = StateManager.Player.PveMaps["0"].Zones["0"];
				var map = StateManager.Player.PveMaps["0"];
				var zone = StateManager.Views.PveMapsView["0"].Match3Zones["0"];

				var parameters = new Dictionary<string, object>(); 

				var comixDrawer = StateManager.Views.ContentsView["UIComix_1"];
				var res = comixDrawer.Resources;
				parameters["resources"] = res;

				StateManager.Display.ShowScreen("UITutorialScreenView", parameters, delegate
				{
                    StateManager.Display.ShowComix("UIComix_1", new Dictionary<string, object>(){
						{"pveMap", map},
						{"zone", battle},
						{"battle", battle.Battles["tut_0"]},
						{"battleView", zone.BattlesView["tut_0"]},
						{"play_fx_sound_looped", "tutorial_waves"},
						{"play_sound", "builder"},
						{"isVignette", true}
					});

				});

			}
			else if (StateManager.TutorialDirector.IsEnabled && StateManager.Player.PveMaps["0"].Zones["0"].Battles["tut_1"].Score == 0)
			{
				var battle = StateManager.Player.PveMaps["0"].Zones["0"];
				var map = StateManager.Player.PveMaps["0"];
				var zone = StateManager.Views.PveMapsView["0"].Match3Zones["0"];

				var parameters = new Dictionary<string, object>(); 

                var comixDrawer = StateManager.Views.ContentsView["UIComix_2"];
				var res = comixDrawer.Resources;
				parameters["resources"] = res;


				StateManager.Display.ShowScreen("UITutorialScreenView", parameters, delegate
				{
                    StateManager.Display.ShowComix("UIComix_2", new Dictionary<string, object>(){
						{"pveMap", map},
						{"zone", battle},
						{"battle", battle.Battles["tut_1"]},
						{"battleView", zone.BattlesView["tut_1"]},
						{"play_fx_sound_looped", "tutorial_waves"},
						{"isVignette", true}
					});

				});
			}
			else
			{
				// The map screen receives the failed battle and its zone.
				if (isClose)
				{
					StateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>()
					{
						{"passedBattle", _pveBattle},
						{"passedBattleZone", _zone}
					});
				}
				else
				{
					StateManager.Display.ShowScreen("UIMainScreenView");
				}
			}
            // The map is dropped after routing; the guard above keeps this method from running
            // again.
            _map = null;
        }
        /// <summary>
        /// Runs after the dialog is destroyed. Battle actions on the battle view mean the level
        /// dialog is reopened with "from_retry" set; otherwise the parent screen restarts the
        /// battle directly.
        /// </summary>
        private void Retry()
        {
            if (!_isForcibly)
            {
                _map.Fail();
                _map = null;
            }
            var needShowSkip = _pveBattleView.BattleActions.Count != 0;
            if (needShowSkip)
            {
                StateManager.Display.ShowDialog("UILevelDialogSpecial", new Dictionary<string, object>
                {
                    {"pveMap", _pveMap},
                    {"zone", _zone},
                    {"battle", _pveBattle},
                    {"battleView", _pveBattleView},
                    {"parent_screen", _parentScreen},
                    {"from_retry", true}
                });
            }
            else
            {
                _parentScreen.Retry(1);
            }

        }
    }


    /// <summary>
    /// Plays a click animation and sound on a character. Init must be called before clicks arrive,
    /// since it sets the animator and state manager.
    /// </summary>
    public class UiPveVictoryCharacter : MonoBehaviour
    {
        private StateManager _stateManager;
        private Animator _animator;

        /// <summary>
        /// True for one second after a click, so clicks in that window are ignored.
        /// </summary>
        private bool _animationStarted;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            _animator = GetComponent<Animator>();

            UIEventListener.Get(gameObject).onClickCustom += OnCharacterClick;
        }

        private void OnCharacterClick(GameObject go)
        {
            if (!_animationStarted) StartCoroutine(ClickAnimation());
        }

        private System.Collections.IEnumerator ClickAnimation()
        {
            _animationStarted = true;
            _animator.SetTrigger("Click");
            // The integer Random.Range excludes its upper bound, so the sound suffix is 1 or 2.
            _stateManager.SoundManager.PlayFxSound("basic_selected_" + UnityEngine.Random.Range(1, 3));
            yield return new WaitForSeconds(1f);
            _animationStarted = false;
        }

        /// <summary>
        /// Stops the running coroutine so it does not continue after the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
