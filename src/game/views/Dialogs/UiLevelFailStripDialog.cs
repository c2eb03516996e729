/*
 * Strip dialog shown when a match-3 level is failed, offering three choices: quit, buy more moves,
 * or get free moves by sending a request to a friend. Init reads the map model and field view from
 * Param and builds the three buttons. It then sorts the battle's UI boosters whose actions all
 * pass their requirements into paid and free lists. The first booster in each list sets up the
 * matching continue button; when a list gives none, that block is hidden and the other centered.
 * Paying, or a successful friend request, hides the dialog and makes the action once the dialog is
 * destroyed. The action's made event then activates the booster on the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.prices;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.logger;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Prices;
using Assets.game.views.Widgets;
using UnityEngine;
using Action = Assets.framework.models.actions.Action;

namespace Assets.game.views.Dialogs
{
	public class UiLevelFailStripDialog : UiDialogController
	{
		public GameObject AvatarPlace;

		public GameObject CloseButtonPlace;
		public GameObject ContinueButtonPlace;
		public GameObject ContinueFreeButtonPlace;

		public GameObject AskMovesObject;
		public GameObject MovesObject;

		public Transform AskBuyMovesTransform;
		public Transform BuyMovesTransform;

		private Match3Map _mapModel;
		private FieldView _field;

		private GameObject _closeButton;
		private GameObject _continueButton;
		private GameObject _continueFreeButton;

		/// <summary>
		/// Click flags ignore repeated taps while a hide, a shop screen or a social request is in
		/// progress.
		/// </summary>
		private bool _isContinueClicked;
		private bool _isUseBoosterClicked;
		private bool _isContinueFreeClicked;
		private bool _isTransactionViewOpen;
		private bool _isCloseButtonClicked;

		private BoosterMatch3View _boosterPayView;
		private BoosterMatch3View _boosterFreeView;
		private Action _boosterPayAction;
		private Action _boosterFreeAction;

		private GetFreeSteps _freeSteps;
		private ISocialInfo _dataFriend;
		private List<ISocialInfo> _users;
		private UiAvatarView _avatarView;
		private string _friendId;

		protected override void Init()
		{
			ShowAnimation = "showLevelTasksStripDialog";
			HideAnimation = "hideLevelTasksStripDialog";
			
			base.Init();
			
			DialogBackground.TitlePlace.SetActive(false);
			DialogBackground.CloseButton.SetActive(false);
			_mapModel = (Match3Map) Param["mapModel"];
			_field = (FieldView) Param["field_view"];
			transform.localPosition = Vector3.up*10000;
			InitButtons();

			IList<string> boosters = _mapModel.BattleView.Boosters;
			
			_freeSteps = new GetFreeSteps();
			_freeSteps.Init(StateManager);
			
			List<BoosterMatch3View> boosterPayViews = new List<BoosterMatch3View>();
			List<BoosterMatch3View> boosterFreeViews = new List<BoosterMatch3View>();
			
			foreach (string booster in boosters)
			{
				BoosterMatch3View boosterMatch3View = StateManager.Views.Match3View.BoosterMatch3View[booster];
				// A booster qualifies only if each configured action passes its requirement: use,
				// buy, premium, and the premium action for the current paid-use count. An empty
				// action name skips that check.
				bool isValidAction = true;
				
				Action action;
				if (!string.IsNullOrEmpty(boosterMatch3View.UseAction))
				{
					action = StateManager.Player.Actions[boosterMatch3View.UseAction];
					if (!action.Requirement.Check())
					{
						isValidAction = false;
					}
				}

				if (!string.IsNullOrEmpty(boosterMatch3View.BuyAction))
				{
					action = StateManager.Player.Actions[boosterMatch3View.BuyAction];
					if (!action.Requirement.Check())
					{
						isValidAction = false;
					}
				}

				if (!string.IsNullOrEmpty(boosterMatch3View.UsePremiumAction))
				{				
					action = StateManager.Player.Actions[boosterMatch3View.UsePremiumAction];
					if (!action.Requirement.Check())
					{
						isValidAction = false;
					}
				}

				// The premium action can differ with how many paid add-moves boosters were already
				// used on this map.
				string usePremiumAction = boosterMatch3View.GetUsePremiumAction(_mapModel.CountUsedPayAddMovesBooster);
				if (!string.IsNullOrEmpty(usePremiumAction))
				{
					action = StateManager.Player.Actions[usePremiumAction];
					if (!action.Requirement.Check())
					{
						isValidAction = false;
					}
				}

				// Boosters that are not UI boosters are never offered, whatever their actions
				// report.
				if (boosterMatch3View.IsUiBooster)
				{
					if (isValidAction)
					{
						if (boosterMatch3View.IsFree)
						{
							boosterFreeViews.Add(boosterMatch3View);
						}
						else
						{
							boosterPayViews.Add(boosterMatch3View);
						}
					}
				}
			}

			InitContinueButton(boosterPayViews);
			InitFreeContinueButton(boosterFreeViews);
		}

		private void InitButtons()
		{
			ButtonPlacer buttonPlacer = CloseButtonPlace.GetComponent<ButtonPlacer>();
			_closeButton = StateManager.Display.AddChild(CloseButtonPlace, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
			var controller = _closeButton.GetComponent<UiButtonTextController>();
			controller.Init(StateManager, buttonPlacer);
			controller.TextLabel.text = Localization.Get("ui-quit");
			// Quit reports OnConfirmed(false) only after the dialog is destroyed; the flag ignores
			// further taps while it hides.
			UIEventListener.Get(_closeButton).onClickCustom += go =>
			{
				if (_isCloseButtonClicked)
					return;
				
				_isCloseButtonClicked = true;
				OnDestroyedDialog += () =>
				{
					if (OnConfirmed != null)
						OnConfirmed(false);
				};
				Hide();
			};
			
			buttonPlacer = ContinueButtonPlace.GetComponent<ButtonPlacer>();
			_continueButton = StateManager.Display.AddChild(ContinueButtonPlace, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
			controller = _continueButton.GetComponent<UiButtonTextController>();
			controller.Init(StateManager, buttonPlacer);
			UIEventListener.Get(_continueButton).onClickCustom += OnContinueClicked;
			
			buttonPlacer = ContinueFreeButtonPlace.GetComponent<ButtonPlacer>();
			_continueFreeButton = StateManager.Display.AddChild(ContinueFreeButtonPlace, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
			controller = _continueFreeButton.GetComponent<UiButtonTextController>();
			controller.Init(StateManager, buttonPlacer);
			UIEventListener.Get(_continueFreeButton).onClickCustom += OnContinueFreeClicked;
		}

		private void InitContinueButton(List<BoosterMatch3View> boosterPayViews)
		{
			// Paid continue is offered at most three times per map. With
			// CountUsedPayAddMovesBooster at 0, 1 or 2 the button can appear; at 3 or more it is
			// hidden.
			if (boosterPayViews.Count > 0 && _mapModel.CountUsedPayAddMovesBooster < 3)
			{
				_boosterPayView = boosterPayViews[0];

				string usePremiumAction = _boosterPayView.GetUsePremiumAction(_mapModel.CountUsedPayAddMovesBooster);
				_boosterPayAction = StateManager.Player.Actions[usePremiumAction];
				// Attached even if the button ends up hidden below; OnBoosterPayMade acts only
				// after this dialog's continue was clicked.
				_boosterPayAction.Event.Attach(_boosterPayAction.ActionEvent.made, OnBoosterPayMade, "*UiLooseController -> InitContinueButton");
				IPrice price = _boosterPayAction.Price;

				// The price view supplies the amount text and the medium icon for the premium
				// action's price.
				var priceView = (PriceView) FactoryManager.Instance.Build<StateManager, IPrice>(typeof (PriceView), price.Type, StateManager, price);


				var controller = _continueButton.GetComponent<UiButtonIconTextController>();
				controller.TextLabel.text = priceView.Amount.ToString();
				controller.IconSprite.atlas = StateManager.Display.LoadAtlas(StateManager.Views.ContentsView[priceView.IconMedium]);
				controller.IconSprite.spriteName = StateManager.Views.ContentsView[priceView.IconMedium].Sprite;
				
				if (!((ICollection<string>)_mapModel.BattleView.Boosters).Contains(_boosterPayView.Id) || !_boosterPayAction.Requirement.Check())
				{
					ContinueButtonPlace.SetActive(false);
					DisableContinueButton();
				}
				else
				{
					ContinueButtonPlace.SetActive(true);
				}
			}
			else
			{
				ContinueButtonPlace.SetActive(false);
				DisableContinueButton();
			}
		}

		/// <summary>
		/// Hides the ask-a-friend block and centers the paid block horizontally.
		/// </summary>
		private void DisableFreeButton()
		{
			AskMovesObject.SetActive(false);
			BuyMovesTransform.localPosition = new Vector3(0, BuyMovesTransform.localPosition.y, BuyMovesTransform.localPosition.z);
		}

		/// <summary>
		/// Hides the paid block and centers the ask-a-friend block horizontally.
		/// </summary>
		private void DisableContinueButton()
		{
			MovesObject.SetActive(false);
			AskBuyMovesTransform.localPosition = new Vector3(0, AskBuyMovesTransform.localPosition.y, AskBuyMovesTransform.localPosition.z);
		}

		private void InitFreeContinueButton(List<BoosterMatch3View> boosterFreeViews)
		{
			_users = _freeSteps.GetPlayers();
			// Free continue needs all of these: a free booster, a passing GetFreeSteps check, no
			// free booster used on this map yet, and at least one candidate friend.
			if (boosterFreeViews.Count > 0 && _freeSteps.Check() && !_mapModel.IsUsedFreeBooster && _users.Count>0)
			{
				_boosterFreeView = boosterFreeViews[0];

				_boosterFreeAction = StateManager.Player.Actions[_boosterFreeView.UsePremiumAction];
				_boosterFreeAction.Event.Attach(_boosterFreeAction.ActionEvent.made, OnBoosterFreeMade, "*UiLooseController -> InitFreeContinueButton");

				if (!_mapModel.IsUsedFreeBooster && _boosterFreeAction.Requirement.Check())
				{
					ContinueFreeButtonPlace.SetActive(true);
					// The move count on the button comes from the booster's repository node; it is
					// 15 when the node has no "count".
					int count = _mapModel.BoostersRepository.GetNode(_boosterFreeView.Id).GetInt("count", 15);
					_continueFreeButton.GetComponent<UiButtonTextController>().TextLabel.text = string.Format(Localization.Get("ui-achievements_get_award_btn"), count);
					// The integer Random.Range excludes its upper bound, so the index runs from 0
					// to Count-1.
					_dataFriend = _users[UnityEngine.Random.Range(0, _users.Count)];
					_friendId = _dataFriend.Uid;
					_avatarView = StateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
					_avatarView.Init(StateManager, 100, 100, false,64,false);
					_avatarView.Load(_dataFriend.PhotUrl, 1);
				}
				else
				{
					DisableFreeButton();
				}
			}
			else
			{
				DisableFreeButton();
			}
		}

		private void OnContinueClicked(GameObject go)
		{
			if (_isContinueClicked)
				return;

			_isContinueClicked = true;

			// If affordable, the action is made in the destroyed handler, so moves are added only
			// after the hide completes.
			if (_boosterPayAction.Requirement.Check() && _boosterPayAction.Price.Check())
			{
				OnDestroyedDialog += () =>
				{
					_boosterPayAction.Make();
					GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("+5moves", "LevelId" + _mapModel.BattleView.Title, true);
				};
				Hide();
			}
			else if(!_isTransactionViewOpen)
			{
				var uiDialogController = StateManager.Display.ShowDialog((ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView"), new Dictionary<string, object> { { "resourceView", "crystals" } });
				uiDialogController.OnDestroyedDialog += UseBooster;
				_isTransactionViewOpen = true;
			}
		}
		
		public void OnContinueFreeClicked(GameObject go)
		{
			if(_isContinueFreeClicked)
				return;
			
			_isContinueFreeClicked = true;
			
			// Fullscreen is left before the social request box is shown.
			if (Screen.fullScreen)
			{
				Screen.SetResolution(Screen.width, Screen.height, false);
			}
			// Loads the current player's social connection; its data for the service type is
			// passed to the request box.
			StateManager.AllUsers.Get(StateManager.Service.Uid, OnPlayerSocialLoaded);
		}

		private void OnPlayerSocialLoaded(framework.models.social_connect.SocialConnect socialConnect)
		{
			// A null connection ends the flow without showing the request.
			if (socialConnect == null)
				return;
			
			if (StateManager != null)
			{
				var socialService = StateManager.SocialServices.SocialService;
				socialService.ShowBoxRequest(socialConnect.Data[socialService.Type], 
					new List<string>{_friendId}, 
					StateManager.Views.SocialAttachments["thanks_for_moves_box_request"], 
					OnSuccess, OnError, OnCancel);
			}
		}

		/// <summary>
		/// Runs when the shop closes. If the price can now be paid, the action is made after the
		/// hide; otherwise _isContinueClicked is reset so the paid button works again.
		/// </summary>
		private void UseBooster()
		{
			if (_isUseBoosterClicked)
				return;

			GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("level_fail_strip_dialog", "to_add_moves", false);
			_isTransactionViewOpen = false;

			if (_boosterPayAction.Requirement.Check() && _boosterPayAction.Price.Check())
			{
				_isUseBoosterClicked = true;
				OnDestroyedDialog += () =>
				{
					GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("+5moves", "LevelId_" + _mapModel.BattleView.Title, false);
					_boosterPayAction.Make();
					GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("+5moves", "LevelId_" + _mapModel.BattleView.Title, true);
				};

				Hide();
			}
			else
			{
				_isContinueClicked = false;
			}
		}

		/// <summary>
		/// Made events started elsewhere are ignored; the booster is activated only when this
		/// dialog's own button began the action.
		/// </summary>
		private void OnBoosterFreeMade(CoreParams cp, IModelParams modelParams)
		{
			if (_isContinueFreeClicked)
			{
				BoosterMade(_boosterFreeView);
			}
		}

		private void OnBoosterPayMade(CoreParams cp, IModelParams modelParams)
		{
			if (_isContinueClicked)
			{
				BoosterMade(_boosterPayView);
			}
		}

		/// <summary>
		/// Builds the booster model from the type stored in the player's match-3 "boosters" node.
		/// If an effect is set, it plays that animation on the field's elements root, then
		/// activates the booster with an empty cell list.
		/// </summary>
		private void BoosterMade(BoosterMatch3View boosterView)
		{
			RawNode boostersNode = StateManager.Player.Match3Repository.GetNode("boosters");
			RawNode boosterNode = boostersNode.GetNode(boosterView.Id);
			BoosterMatch3 booster = (BoosterMatch3)FactoryManager.Instance.Build<Match3Map, string, RawNode, Player>(typeof(BoosterMatch3), boosterNode.GetString("type"), _mapModel, boosterView.Id, boosterNode, _mapModel.User);

			if (!string.IsNullOrEmpty(boosterView.Effect))
			{
				AnimationView animationView = StateManager.Display.AddChild(_field.ElementsRoot, boosterView.Effect, false).GetComponent<AnimationView>();
				animationView.Init(StateManager, new Dictionary<string, object>{{"booster_match3", booster}, {"ui", true}});
				animationView.Play();
			}
			booster.Activate(new List<int>());
		}

		private void OnSuccess(framework.social.requests.responses.IRequestResponse obj)
		{
			// The friend is recorded in GetFreeSteps before the free action is checked and made.
			_freeSteps.Save(_friendId);
			if (_boosterFreeAction.Requirement.Check() && _boosterFreeAction.Price.Check())
			{
				OnDestroyedDialog += () =>
				{
					_boosterFreeAction.Make();
				};

				Hide();
			}
		}

		/// <summary>
		/// Drops the friend whose request failed or was cancelled and picks another at random,
		/// reloading the candidate list when none remain.
		/// </summary>
		private void LoadNewUser()
		{
			_users.Remove(_dataFriend);
			if (_users.Count == 0)
				_users = _freeSteps.GetPlayers();
			_dataFriend = _users[UnityEngine.Random.Range(0, _users.Count)];
			_friendId = _dataFriend.Uid;
			_avatarView.Load(_dataFriend.PhotUrl, 1);
		}

		/// <summary>
		/// Error and cancel recover the same way: log, re-enable the free button and show another
		/// friend.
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
		
		protected override void OnDestroyed()
		{
			base.OnDestroyed();
			if(_boosterPayAction != null)
				_boosterPayAction.Event.Detach(_boosterPayAction.ActionEvent.made, OnBoosterPayMade);
			if(_boosterFreeAction != null)
				_boosterFreeAction.Event.Detach(_boosterFreeAction.ActionEvent.made, OnBoosterFreeMade);
		}
	}
}
