/*
 * Plays back a recorded match-3 battle. Init reads the replay JSON, the battle model and the
 * opponent from Param. It builds a Match3Map seeded with the recorded random state, passes the
 * move list to InitBattle, and then starts the battle. The battle's Started event leads to
 * OnStartBattle, which sets complexity, may auto-start playback, hooks the field's replay-finish
 * event and creates the progress bar. The end of a replay, from either the field or game over,
 * shows the end dialog once. Orientation changes re-parent every placed widget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using assets.framework.core.repositories;
using Assets.game.logger;
using Assets.game.match3.model;
using Assets.game.models.items;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using Assets.game.views.Windows;

using Assets.framework.models.replay_maps;
using Assets.game.Components;
using Assets.game.views.Buttons;
using Assets.framework.models.pve_maps.zones.battles;

using Assets.framework.models.incoming.pvp;

namespace Assets.game.views
{
	public class UiReplayScreenView : UiBattleScreenView
	{
		public UnityEngine.GameObject UiFriendInfoPrefab;
		public GameObject RecordLabelGo;
		public TweenColor RecordLabelTween;
		
		/// <summary>
		/// Its Started and Completed events are attached in Init and detached in OnDestroy.
		/// </summary>
		private ReplayBattle _pveBattle;
		
		private IncomingPvpItem _opponent;
		
		private ReplayProgressController _replayProgressBar;
		
		/// <summary>
		/// The recorded move list from the replay's "move" entry; it is shared with InitBattle and
		/// the progress bar.
		/// </summary>
		private List<object> _replayMove;
		
		/// <summary>
		/// These are one-shot latches that are set on first use and never cleared, so home
		/// navigation and the end dialog each happen at most once.
		/// </summary>
		private bool _homeButtonLock;
		private bool _replayShowLock;
		
		private bool _isTutorial;

		private UiButtonController _homeButtonController;
		private UiButtonTextController _startButtonController;
		
		public Assets.game.views.Orientation.ReplayScreenOrientationController CurrentOrientation { get; private set; }
		
		private UiFriendInfoView _friendView;

		/// <summary>
		/// Adds the background, tile and "totems_ship" content sources to the base list; each key
		/// must exist in ContentsView or the indexer lookup fails.
		/// </summary>
		protected override List<string> GetResources()
		{
			List<string> list = base.GetResources();
			var content = StateManager.Views.ContentsView[BackgroundView.Background];
			var content2 = StateManager.Views.ContentsView[BackgroundView.Tile];
			var content3 = StateManager.Views.ContentsView["totems_ship"];
			var list2 = new List<string>
			{
				content.Source,
				content2.Source,
				content3.Source
			};
			list.AddRange(list2);
			return list;
		}

		protected override void Init()
		{
			base.Init();
			
			string replayStr = (string) Param["replay"];
			_pveBattle = (ReplayBattle)Param["battle"];

			_opponent = (IncomingPvpItem) Param["opponent"];
			
			// The parsed replay must contain a "move" list and a "random" object, or the casts and
			// lookups below throw.
			var replayObj = (Dictionary<string, object>)fastJSON.JSON.Instance.Parse(replayStr);

			_replayMove = (List<object>) replayObj["move"]; 
			var random = (Dictionary<string, object>)replayObj["random"];
			
			CurrentOrientation = GetOrientation<Assets.game.views.Orientation.ReplayScreenOrientationController>();
			
			RecordLabelGo.transform.SetParent(CurrentOrientation.RecordLabelPlacer.transform);
			
			// The handlers are attached before _pveBattle.Start() at the end of Init, so the
			// Started event reaches OnStartBattle.
			_pveBattle.Event.Attach(_pveBattle.BattleEvent.Started, OnStartBattle, "uiBattleScreenView -> StartBattle");
			_pveBattle.Event.Attach(_pveBattle.BattleEvent.Completed, OnBattleCompleted, "uiPvEScreenView -> Init");
			
			_isTutorial = StateManager.TutorialDirector.IsEnabled;

			// In the tutorial the timeline is hidden and no friend info view is created, so
			// _friendView stays null and the null checks elsewhere skip it.
			if (_isTutorial)
			{
				CurrentOrientation.TimeLinePlacer.gameObject.SetActive(false);
			}
			else
			{
				var go = NGUITools.AddChild(CurrentOrientation.EnemyLevelPlacer, UiFriendInfoPrefab);
				_friendView = go.GetComponent<UiFriendInfoView>();
				_friendView.Init(StateManager, _opponent.UserId, _opponent.FriendPvp);
			}
			
			InitButtons();

			// Only the last entry of "random" survives the loop. For entries "a" then "b", mapId
			// ends as "b". An empty object leaves mapId as "" and map as null.
			RawNode map = null;
			string mapId = "";
			foreach (KeyValuePair<string, object> kvp in random)
			{
				map = new RawNode(kvp.Value);
				mapId = kvp.Key;
			}
			// The random definition from the "randoms" repository is combined with the recorded
			// state node to rebuild the same random sequence.
			RawNode randomRaw = StateManager.Repositories.Get("randoms").GetNode(mapId);
			assets.framework.models.randoms.Random ranmod = new assets.framework.models.randoms.Random(mapId, randomRaw, map, null, null);
			Match3Map match3Map =
				new Match3Map(GameTypes.ReplayBattle, StateManager, ViewModel, 
				              ranmod, UIRoot.list[0],
				              ViewModel.Stars, true);
			SetMapModel(match3Map);
			InitBattle(false, 0, _replayMove, false);
			
			// Start comes last, after the map model and moves are in place, because it raises the
			// Started event handled by OnStartBattle.
			_pveBattle.Start();
		}
		
		private void InitProgress()
		{
			// This is called only from OnStartBattle, so the bar does not exist before the battle
			// starts.
			_replayProgressBar = StateManager.Display.AddChild(CurrentOrientation.TimeLinePlacer, "replay_progress_bar", false, false).GetComponent<ReplayProgressController>();
			_replayProgressBar.Init(StateManager, Field, _replayMove);
		}
		
		private void InitButtons()
		{
			var instance = StateManager.Display.AddChild(CurrentOrientation.HomeButtonPlacer, "home_button", false, false);
			_homeButtonController = instance.GetComponent<UiButtonController>();
			_homeButtonController.Init(StateManager);
			UIEventListener.Get(instance).onClickCustom += OnHomeClicked;
			
			var placer = CurrentOrientation.StartButtonPlacer.GetComponent<ButtonPlacer>();
			// The prefab name is built from the placer, so size "big" with type "green" would load
			// "button_big_green".
			var startBtn = StateManager.Display.AddChild(CurrentOrientation.StartButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false);
			_startButtonController = startBtn.GetComponent<UiButtonTextController>();
			_startButtonController.Init(StateManager, placer);
			_startButtonController.TextLabel.text = Localization.Get("ui-replay");
			UIEventListener.Get(startBtn).onClickCustom += OnStartClicked;
		}
		
		override protected void OnChangeOrientation ()
		{
			base.OnChangeOrientation();
			CurrentOrientation = GetOrientation<Assets.game.views.Orientation.ReplayScreenOrientationController>();
			if (_replayProgressBar != null)
			{
				_replayProgressBar.OnChangeOrientation(CurrentOrientation.TimeLinePlacer);
			}
			if (_friendView != null)
			{
				_friendView.ChangeOrientation(CurrentOrientation.EnemyLevelPlacer);
			}
			_homeButtonController.OnChangeOrientation(CurrentOrientation.HomeButtonPlacer);
			_startButtonController.OnChangeOrientation(CurrentOrientation.StartButtonPlacer);

			RecordLabelGo.transform.SetParent(CurrentOrientation.RecordLabelPlacer.transform);
			
			// Every orientation change re-applies timeline visibility, keeping it hidden
			// throughout the tutorial.
			CurrentOrientation.TimeLinePlacer.gameObject.SetActive(!_isTutorial);
		}
		
		public void OnStartClicked(GameObject go)
		{
			// Hiding the button first stops a second press from starting playback again.
			_startButtonController.gameObject.SetActive(false);
			
			if (Field != null)
			{
				Field.StartBattle();
				Field.TotemShip.SpawnTotems();
				
 				RecordLabelTween.ResetToBeginning();
				RecordLabelTween.PlayForward();
			}
		}
		
		private void OnHomeClicked(GameObject go)
		{
			if (_homeButtonLock) return;
			_homeButtonLock = true;
			
			StateManager.Display.ShowScreen("UIMainScreenView");
		}
		
		override protected void OnStartBattle(assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams param)
		{
			base.OnStartBattle(cp, param);
			StartBattleParams startBattleParams = param as StartBattleParams;
			if (startBattleParams != null)
			{
				MapModel.SetComplexity(startBattleParams.ComplexityId);
			}
			
			StateManager.SoundManager.CrossFadePlaySound("battle", LoopType.Simple, 1);

			// With "showWithFadeIn" the vignette fades in before any auto-start. Either branch
			// auto-starts only when "autoStart" holds a bool true; another type there makes the
			// cast throw.
			if (Param.ContainsKey("showWithFadeIn"))
			{
				StateManager.Display.Vignette.ShowWithFadeVignette(null, 1);
				if (Param.ContainsKey("autoStart") &&(bool)Param["autoStart"])
				{
					_startButtonController.gameObject.SetActive(false);
					OnStartClicked(null);
				}
			}else if (Param.ContainsKey("autoStart") &&(bool)Param["autoStart"])
			{
				_startButtonController.gameObject.SetActive(false);
				OnStartClicked(null);					
			}
			
			if (Param.ContainsKey("hideHomeButton"))
			{
				_homeButtonController.gameObject.SetActive(false);
			}
			
			// This is unsubscribed in OnDestroy along with destroying the field.
			Field.OnReplayFinish += OnReplayFinish;
			Field.SetUserId(_opponent.UserId);
			
			InitProgress();
		}

		override protected void OnAllElementInited ()
		{
			base.OnAllElementInited();
			StateManager.Display.EnableBatchBackground(true, this);
		}
		
		/// <summary>
		/// Nothing happens in a replay when the battle is won.
		/// </summary>
		override protected void OnBattleWon (assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams modelParams)
		{
			
		}
		
		override protected void OnBattleGameover (assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams modelParams)
		{
			if(_isTutorial)
			{
				// A failed replay during the tutorial satisfies the "replay_battle_failed"
				// condition.
				StateManager.TutorialDirector.SkipCondition("replay_battle_failed");
			}
		}
		
		override protected void OnEndTurn (assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams modelParams)
		{
			
		}

		override protected void OnStartTurn (assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams modelParams)
		{
			// Skipped if a turn starts before InitProgress has created the bar.
			if (_replayProgressBar != null)
			{
				_replayProgressBar.UpdateStep(Field.Model.SpentSteps);
			}
		}

		/// <summary>
		/// Game over and the field's replay-finish event both end here; _replayShowLock keeps the
		/// dialog to one showing.
		/// </summary>
		override protected void OnGameOver (assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams modelParams)
		{
			OnReplayFinish();
		}
		
		private void OnReplayFinish()
		{
			if (_replayShowLock) return;
			_replayShowLock = true;
			
			// Samples the tween at its end state and disables it, so the record label stops in its
			// final colour.
			RecordLabelTween.Sample(1.0f, true);
			RecordLabelTween.enabled = false;
			
			if (!_isTutorial)
			{
				// The end dialog receives the opponent and is shown only outside the tutorial.
				StateManager.Display.ShowDialog("UIReplayEnd", new Dictionary<string, object> {{"opponent", _opponent}});
			}
		}

		/// <summary>
		/// Detaches the battle events and field callback registered earlier so no handler fires on
		/// this destroyed view, then destroys the field.
		/// </summary>
		void OnDestroy()
		{
			if (_pveBattle != null)
			{
				_pveBattle.Event.Detach(_pveBattle.BattleEvent.Started, OnStartBattle);
				_pveBattle.Event.Detach(_pveBattle.BattleEvent.Completed, OnBattleCompleted);
			}
			
			if (Field != null)
			{
				Field.OnReplayFinish -= OnReplayFinish;
				Field.DoDestroy();
			}
		}
	}
}
