/*
 * Builds and runs the match-3 booster bar. Init turns the booster views into factory-built
 * BoosterMatch3 models, and makes one UiBoosterCellView per paid booster and, outside PvE, per
 * slot of the current hero's level. Boosters maps each cell to a cooldown in turns, and OnEndTurn
 * lowers positive values after a turn that cost a move, as flagged by OnStartTurn. Selecting a
 * cell spawns an animation view and slides the selected panel in; Confirm hands that view off to
 * activate, and Exit destroys it. Cell start and finish events disable and re-enable all cells,
 * refill spent free boosters and run per-action extras such as the random booster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.framework.models.heroes;
using Assets.framework.models.pvp_maps;
using Assets.framework.models.quests.triggers;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.enums;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Boosters
{

	public class UiBoostersView : MonoBehaviour
	{
		public BoosterViewButtonsController BoosterPanelHorizontal;
		public BoosterViewButtonsController BoosterPanelVertical;
		public UIGrid BoostersGrid;
		public GameObject UiBoosterView;
		public UiButtonController ConfirmButton;
		public UiButtonController ExitButton;
			
		/// <summary>
		/// Effect object shown only while a booster is selected and its panel has finished sliding
		/// in.
		/// </summary>
		public GameObject ConfirmButtonEffectGo;

        private Match3Map _map;
        private FieldView _fieldView;
        private UiBoosterCellView _selectedBoosterCellView;
        private StateManager _stateManager;
        private UiHUDText _uiHUDText;
        /// <summary>
        /// Set in OnStartTurn when the turn's Match3MapParams report MoveCost above 0; OnEndTurn
        /// counts cooldowns down only while it is true and then resets it.
        /// </summary>
        private bool _changeStep = false;
        private PvpBattle _pvpBattle;

		/// <summary>
		/// Model for each booster view; RechargeBooster and FillFreeBoosters overwrite an entry
		/// with a fresh model when a booster is rebuilt, and OnStartTurn looks models up by a
		/// cell's BoosterView.
		/// </summary>
		private readonly Dictionary<BoosterMatch3View, BoosterMatch3> _boostersMatch3 = new Dictionary<BoosterMatch3View, BoosterMatch3>();
        /// <summary>
        /// Cooldown per cell in turns: 0 means ready, a positive value counts down in OnEndTurn,
        /// and -1 (paid or locked cells) is never lowered there.
        /// </summary>
        public Dictionary<UiBoosterCellView, int> Boosters { get; private set; }

        /// <summary>
        /// Free cells, including locked hero slots and cells added by the random booster.
        /// </summary>
        private List<UiBoosterCellView> _boostersFreeViews = new List<UiBoosterCellView>();
        private List<UiBoosterCellView> _boostersPayViews = new List<UiBoosterCellView>();
        private List<BoosterMatch3View> _boostersFree = new List<BoosterMatch3View>();
        private List<BoosterMatch3View> _boostersPay = new List<BoosterMatch3View>();
        /// <summary>
        /// Repository node with one child node per booster id; each child's "type" and the node
        /// itself go to the factory.
        /// </summary>
        private RawNode _boostersNode;
        /// <summary>
        /// Animation view of the selected but not yet confirmed booster; null when nothing is
        /// selected, which makes Confirm and Exit do nothing.
        /// </summary>
        private UiBoosterAnimationView _boosterAnimationView;
        // The view of the booster last confirmed; its finish, and the action that follows, may
        // come after _boosterAnimationView is cleared.
        private UiBoosterAnimationView _activatedBoosterAnimationView;
        private BoosterViewObject _boosterViewObject;
        /// <summary>
        /// Ids the random booster can grant, built on its first use and shrunk by one per grant for
        /// the rest of this view's life.
        /// </summary>
        private List<string> _randomBoosterFuncBoosters;
        /// <summary>
        /// Extra behaviour keyed by a booster view's ActionName, run in OnFinishedMadeBooster after
        /// a booster was used.
        /// </summary>
        private readonly Dictionary<string, Action<UiBoosterCellView>> _boosterActions = new Dictionary<string, Action<UiBoosterCellView>>();
        /// <summary>
        /// Cells created so far; it numbers cell names and sort order and drives the grid cell
        /// size.
        /// </summary>
        private int _createViewCount;
        /// <summary>
        /// Panel matching the screen orientation; the other panel is kept hidden.
        /// </summary>
        private BoosterViewButtonsController _currentBoosterPanel;

        /// <summary>
        /// Needs pvpBattle whenever the battle type is not PvE, since its CurrentHero is read then.
        /// Must run before the other members, as it creates Boosters and the booster view object
        /// they use.
        /// </summary>
        public void Init(StateManager stateManager, List<BoosterMatch3View> boosters, Match3Map map, FieldView fieldView, PvpBattle pvpBattle = null)
        {
            _map = map;
            _fieldView = fieldView;
            _stateManager = stateManager;
            _pvpBattle = pvpBattle;
            _uiHUDText = new UiHUDText(stateManager, fieldView.CenterOfField);
			_uiHUDText.SetSpeed(1f);

            _currentBoosterPanel = (!ScreenInfo.IsHorizontal) ? BoosterPanelVertical : BoosterPanelHorizontal;

            BoosterPanelHorizontal.transform.localPosition = new Vector3(ScreenInfo.IsMobile ? 10 : -45, 0);
			Boosters = new Dictionary<UiBoosterCellView, int>();
			_map.Event.Attach(_map.Match3MapEvent.startTurn, OnStartTurn, "*UiBoostersView -> OnStartTurnr");
			_map.Event.Attach(_map.Match3MapEvent.endTurn, OnEndTurn, "*UiBoostersView -> OnEndTurn");


            _boostersNode = _stateManager.Player.Match3Repository.GetNode("boosters");

            foreach (var bView in boosters)
            {
                // Boosters flagged IsUiBooster get no model or cell here.
                if (bView.IsUiBooster) continue;

                // Views are only sorted here; paid cells are created below from this list, free
                // cells from the hero's level.
                if (bView.IsFree)
                    _boostersFree.Add(bView);
                else
                    _boostersPay.Add(bView);

                // The factory picks the BoosterMatch3 subclass from the node's "type" string.
                var boosterNode = _boostersNode.GetNode(bView.Id);
                _boostersMatch3[bView] = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3),
                    boosterNode.GetString("type"), _map, bView.Id, boosterNode, _stateManager.Player);
            }

            var boosterCount = 0;
            foreach (var boosterMatch3View in _boostersPay)
            {
                var boosterCellView = CreateBoosterCellView();
                _boostersPayViews.Add(boosterCellView);
                // Paid cells start at -1, so end-of-turn cooldown counting never touches them.
                Boosters[boosterCellView] = -1;
                boosterCellView.SetBooster(_boostersMatch3[boosterMatch3View]);
                boosterCount++;
            }

			// Outside PvE each entry of the current hero's level boosters becomes a free cell; an
			// empty name gives a locked slot.
			if (_map.BattleType != GameTypes.PvEBattle)
			{
				var hero = _pvpBattle.CurrentHero;
				if (hero != null)
					foreach (string boosterName in hero.CurrentLevel.Boosters)
					{
						var boosterCellView = CreateBoosterCellView();
						_boostersFreeViews.Add(boosterCellView);
						if (!string.IsNullOrEmpty(boosterName))
						{
							var bView = _stateManager.Views.Match3View.BoosterMatch3View[boosterName];
							var boosterNode = _boostersNode.GetNode(bView.Id);
							BoosterMatch3 boosterMatch3 = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), boosterNode.GetString("type"), _map, bView.Id, boosterNode, _stateManager.Player);
							_boostersMatch3[bView] = boosterMatch3;
							boosterCellView.SetBooster(boosterMatch3);
							// Hero boosters start ready, with cooldown 0.
							boosterCellView.SetCooldownImmediatly(0);
							Boosters[boosterCellView] = 0;

						}
						else
						{
							boosterCellView.SetLocked();
							Boosters[boosterCellView] = -1;
						}
						boosterCount++;
					}
			}

			UIWidget widget = GetComponent<UIWidget>();
			// Uses the cell height left by the last CreateBoosterCellView call; for example four
			// desktop cells give 165 * 4 + 60 = 720.
			widget.height = (int)(BoostersGrid.cellHeight * Boosters.Count + 60);

            // With no cells the whole bar is hidden and no booster actions are registered.
            if (boosterCount == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                InitBoosterActions();
            }

            // Created before ChangeCurrentPlacer, which moves it to the placer of the current
            // panel.
            _boosterViewObject = _stateManager.Display.AddChild(_currentBoosterPanel.CurrentBoosterPlacer, "BoosterViewObject", true).GetComponent<BoosterViewObject>();
			
			UIEventListener.Get(ConfirmButton.gameObject).onClickCustom += OnConfirmBoosterClicked;
			UIEventListener.Get(ExitButton.gameObject).onClickCustom += OnExitBoosterClicked;
            ChangeCurrentPlacer();
		}

        /// <summary>
        /// Reparents the bar under newPlacer keeping its local transform, lets every cell react,
        /// then re-lays the grid and moves the shared pieces to the panel for the new orientation.
        /// </summary>
        public void ChangeOrientation(GameObject newPlacer)
        {
            transform.SetParent(newPlacer.transform, false);
            foreach (var freeView in _boostersFreeViews)
            {
                freeView.OnOrientationChange();
            }
            foreach (var payView in _boostersPayViews)
            {
                payView.OnOrientationChange();
            }
            BoostersGrid.arrangement = (!ScreenInfo.IsHorizontal) ? UIGrid.Arrangement.Vertical : UIGrid.Arrangement.Horizontal;
            BoostersGrid.Reposition();

            ChangeCurrentPlacer();
        }
        /// <summary>
        /// Re-enables every cell and plays its default state, using the PvP variant outside PvE
        /// battles.
        /// </summary>
        public void ShowAllBooster()
        {
            foreach (var booster in Boosters)
            {
                booster.Key.SetActive(true);
                booster.Key.PlayState(_map.BattleType == GameTypes.PvEBattle ? "ToDefault" : "PVPToDefault");    
            }
        }

        /// <summary>
        /// Both panels are switched on while the booster view object, buttons and grid move to the
        /// placers of the panel matching ScreenInfo.IsHorizontal; afterwards only that panel stays
        /// active.
        /// </summary>
        private void ChangeCurrentPlacer()
        {
            BoosterPanelHorizontal.gameObject.SetActive(true);
            BoosterPanelVertical.gameObject.SetActive(true);
            _currentBoosterPanel = (!ScreenInfo.IsHorizontal) ? BoosterPanelVertical : BoosterPanelHorizontal;
            _boosterViewObject.ChangeOrientation(_currentBoosterPanel.CurrentBoosterPlacer);
            ExitButton.OnChangeOrientation(_currentBoosterPanel.ExitButtonPlacer);
            ConfirmButton.OnChangeOrientation(_currentBoosterPanel.ConfirmButtonPlacer);

            BoostersGrid.transform.parent = _currentBoosterPanel.BoostersGridPlacer.transform;
            BoostersGrid.transform.localPosition = Vector3.zero;
            BoosterPanelHorizontal.gameObject.SetActive(ScreenInfo.IsHorizontal);
            BoosterPanelVertical.gameObject.SetActive(!ScreenInfo.IsHorizontal);
        }

        /// <summary>
        /// Instantiates one cell under the grid, hooks its start, finish and selection events to
        /// this view, and resizes the grid for the new total.
        /// </summary>
        private UiBoosterCellView CreateBoosterCellView()
        {
            var boosterCellViewGo = NGUITools.AddChild(BoostersGrid.gameObject, UiBoosterView);
            var boosterCellView = boosterCellViewGo.GetComponent<UiBoosterCellView>();
            boosterCellView.Init(_stateManager, _fieldView, _uiHUDText);
            boosterCellView.AddOrder(_createViewCount);
            // Three-digit counter in the name, for example UiBoosterCellView_007 for the eighth
            // cell.
            boosterCellViewGo.name = string.Format("UiBoosterCellView_{0:000}", _createViewCount);
            boosterCellView.OnStart += OnStartMadeBooster;
            boosterCellView.OnFinished += OnFinishedMadeBooster;
            boosterCellView.OnSelected += OnSelectedBooster;
            _createViewCount++;
            // On mobile cells are square and shrink as the count grows: the 2nd cell sets 400, the
            // 3rd 300, the 4th 260, and the 1st or 5th onward 240.
            if (ScreenInfo.IsMobile)
            {
                int cellHeight;
                if (_createViewCount == 2)
                    cellHeight = 400;
                else if (_createViewCount == 3)
                    cellHeight = 300;
                else if (_createViewCount == 4)
                    cellHeight = 260;
                else
                    cellHeight = 240;
                BoostersGrid.cellHeight = cellHeight;
                BoostersGrid.cellWidth = cellHeight;
            }
            else
            {
                // On desktop up to three cells use height 190 at y -20; more use 165 at y -30.
                if (_createViewCount <= 3)
                {
                    BoostersGrid.transform.localPosition = new Vector3(0, -20);
                    BoostersGrid.cellHeight = 190;
                }
                if (_createViewCount > 3)
                {
                    BoostersGrid.transform.localPosition = new Vector3(0, -30);
                    BoostersGrid.cellHeight = 165;
                }
            }
            BoostersGrid.arrangement = (!ScreenInfo.IsHorizontal) ? UIGrid.Arrangement.Vertical : UIGrid.Arrangement.Horizontal;
            BoostersGrid.repositionNow = true;
            return boosterCellView;
        }

		/// <summary>
		/// Tutorial conditions are passed first. The cell is then shown in the booster view object,
		/// and its animation prefab is created under this view with start and processed callbacks
		/// forwarded to the selected cell. Finally the panel slides in.
		/// </summary>
		private void OnSelectedBooster(UiBoosterCellView boosterCellView)
		{
			if (_stateManager.TutorialDirector.IsEnabled)
			{
				if (_stateManager.Display.CurrentConversationController != null)
					_stateManager.Display.CurrentConversationController.CheckPassCondition("booster_selected");
				_stateManager.TutorialDirector.SkipCondition("booster_selected");
			}
			_selectedBoosterCellView = boosterCellView;
			_boosterViewObject.SetBooster(_stateManager, _selectedBoosterCellView.BoosterView, 120);
			_boosterViewObject.OverlayIcon.enabled = false;
			_boosterAnimationView = _stateManager.Display.AddChild(this.gameObject, boosterCellView.BoosterView.Animation).GetComponent<UiBoosterAnimationView>();
			_boosterAnimationView.Init(_stateManager, boosterCellView.BoosterMatch3, _map, _fieldView, OnBoosterStart, OnBoosterProcessed);
			_boosterAnimationView.OnColorChanged += SetBoostreColor;
			
			StartCoroutine(ShowSelectedBooster());
		}

		/// <summary>
		/// An empty color leaves the background unchanged; otherwise the color is looked up by name
		/// in BoosterColorView.
		/// </summary>
		public void SetBoostreColor(string color)
		{
			if (string.IsNullOrEmpty(color)) return;
			var bcView = _stateManager.Views.Match3View.BoosterColorView[color];
			_boosterViewObject.Background.color = bcView.Color;
		}


        /// <summary>
        /// Both callbacks forward to whichever cell is selected at call time.
        /// </summary>
        private void OnBoosterStart()
        {
            _selectedBoosterCellView.OnBoosterStart();
        }

        private void OnBoosterProcessed()
        {
            _selectedBoosterCellView.OnBoosterProcessed();
        }

        /// <summary>
        /// Plays the slide-in tweens on the active panel and snaps the hidden panel's tweens to
        /// their end, so both panels agree if the orientation changes. The confirm effect appears
        /// after the tween duration.
        /// </summary>
        public IEnumerator ShowSelectedBooster()
        {
            if (_currentBoosterPanel == BoosterPanelHorizontal)
            {
                BoosterPanelHorizontal.BoostersTweenPosition.PlayForward();
                BoosterPanelHorizontal.SelectedBoosterTweenPosition.PlayForward();
                BoosterPanelVertical.BoostersTweenPosition.transform.localPosition = BoosterPanelVertical.BoostersTweenPosition.to;
                BoosterPanelVertical.SelectedBoosterTweenPosition.transform.localPosition = BoosterPanelVertical.SelectedBoosterTweenPosition.to;
                
            }
            else
            {
                BoosterPanelHorizontal.BoostersTweenPosition.transform.localPosition = BoosterPanelHorizontal.BoostersTweenPosition.to;
                BoosterPanelHorizontal.SelectedBoosterTweenPosition.transform.localPosition = BoosterPanelHorizontal.SelectedBoosterTweenPosition.to;
                BoosterPanelVertical.BoostersTweenPosition.PlayForward();
                BoosterPanelVertical.SelectedBoosterTweenPosition.PlayForward();
            }
           
            yield return new WaitForSeconds(_currentBoosterPanel.BoostersTweenPosition.duration);
            ConfirmButtonEffectGo.SetActive(true);
        }


		/// <summary>
		/// Reverse of ShowSelectedBooster, snapping the hidden panel to the start of its tweens.
		/// The button go becomes clickable again only after the selected-panel tween duration.
		/// </summary>
		public IEnumerator HideSelectedBooster(GameObject go)
		{
			ConfirmButtonEffectGo.SetActive(false);
            if (_currentBoosterPanel == BoosterPanelHorizontal)
            {
                BoosterPanelHorizontal.BoostersTweenPosition.PlayReverse();
                BoosterPanelHorizontal.SelectedBoosterTweenPosition.PlayReverse();
                BoosterPanelVertical.BoostersTweenPosition.transform.localPosition = BoosterPanelVertical.BoostersTweenPosition.from;
                BoosterPanelVertical.SelectedBoosterTweenPosition.transform.localPosition = BoosterPanelVertical.SelectedBoosterTweenPosition.from;
            }
            else
            {
                BoosterPanelHorizontal.BoostersTweenPosition.transform.localPosition = BoosterPanelHorizontal.BoostersTweenPosition.from;
                BoosterPanelHorizontal.SelectedBoosterTweenPosition.transform.localPosition = BoosterPanelHorizontal.SelectedBoosterTweenPosition.from;
                BoosterPanelVertical.BoostersTweenPosition.PlayReverse();
                BoosterPanelVertical.SelectedBoosterTweenPosition.PlayReverse();
            }
            yield return new WaitForSeconds(_currentBoosterPanel.SelectedBoosterTweenPosition.duration);
			go.GetComponent<BoxCollider>().enabled = true;
			
		}

		private void OnConfirmBoosterClicked(GameObject go)
		{
			// In a tutorial the use is reported and tutorial_booster_used is made, even if the
			// target check below fails.
			if (_stateManager.TutorialDirector.IsEnabled)
			{
				if (_stateManager.Display.CurrentConversationController != null)
					_stateManager.Display.CurrentConversationController.CheckPassCondition("booster_used");
				_stateManager.TutorialDirector.SkipCondition("booster_used");
				_stateManager.Player.Actions["tutorial_booster_used"].Make();
			}


			// The button's collider stays off until HideSelectedBooster re-enables it, blocking a
			// second click. _boosterAnimationView is cleared, so Exit can no longer cancel the
			// confirmed booster.
			if (_boosterAnimationView != null && _boosterAnimationView.CheckTargetCells())
			{
				go.GetComponent<BoxCollider>().enabled = false;
				_activatedBoosterAnimationView = _boosterAnimationView;
				_boosterAnimationView.OnActivateBooster();
                _boosterAnimationView = null;

                StartCoroutine(HideSelectedBooster(go));
			}
		}

        private void OnExitBoosterClicked(GameObject go)
        {

			var _quest = _stateManager.Player.Tutorials["1"];
			// While a tutorial runs, Exit is ignored whenever trigger "09" of the chain of
			// tutorial "1" is available.
			if (_stateManager.TutorialDirector.IsEnabled)
			{

				var _trigger = (StartRequirementTrigger)_quest.Trigger;
				var isAvailable = ((ChainTrigger)_trigger.Trigger).Triggers["09"].IsAvailable();
				if (isAvailable) return;


			}

            // Only a selected, unconfirmed booster can be cancelled: its effects stop, its view is
            // destroyed and the cell's selection is cancelled before the panel slides back.
            if (_boosterAnimationView != null)
            {
                go.GetComponent<BoxCollider>().enabled = false;
                _boosterAnimationView.CancelFx();
                _boosterAnimationView.DoDestroy();
                _boosterAnimationView = null;
                _selectedBoosterCellView.CancelSelectBooster();
                StartCoroutine(HideSelectedBooster(go));
            }

        }

        private void InitBoosterActions()
        {
            _boosterActions.Add("random_booster", RandomBoosterFunc);
        }

        /// <summary>
        /// Runs after a random booster was used, reading AddBoostersCount from the cell's model as
        /// RandomBooster. Each use grants one booster as a new child cell; the random cell itself
        /// is removed once it has AddBoostersCount children or no ids remain.
        /// </summary>
        private void RandomBoosterFunc(UiBoosterCellView boosterCellView)
        {
            var boosterMatch3 = boosterCellView.BoosterMatch3 as RandomBooster;

            // Booster ids of every hero whose Requirement passes, skipping empty slots and heroes
            // whose level itself holds random_booster; an id found on two heroes appears twice.
            if (_randomBoosterFuncBoosters == null)
            {
                _randomBoosterFuncBoosters = new List<string>();
                foreach (var hero in _stateManager.Player.Heroes)
                {
                    var checkHero = hero.Value;
                    if (!checkHero.Requirement.Check()) continue;
                    var boosters = checkHero.CurrentLevel.Boosters;
                    if (boosters.Contains("random_booster")) continue;
                    _randomBoosterFuncBoosters.AddRange(boosters.Where(b => !string.IsNullOrEmpty(b)));
                }
            }

            if (_randomBoosterFuncBoosters.Count > 0)
            {
                var boosterId = _randomBoosterFuncBoosters[UnityEngine.Random.Range(0, _randomBoosterFuncBoosters.Count)];
                // The chosen id is passed to the confirmed animation view as booster_id.
                _activatedBoosterAnimationView.SetInitAnimationParam(new Dictionary<string, object>
                {
                    {"booster_id", boosterId}
                });

                var targetView = CreateBoosterCellView();
                _boostersFreeViews.Add(targetView);
                boosterCellView.ChildrenViews.Add(targetView);
                targetView.ParentView = boosterCellView;

                // With a zero wait the recharge coroutine has no yields, so the new cell is filled
                // and set to cooldown 0 before StartCoroutine returns.
                RechargeBooster(targetView, boosterId, 0);

                // Remove drops only one occurrence, so a duplicated id can be granted again.
                _randomBoosterFuncBoosters.Remove(boosterId);
            }

            // Example: with AddBoostersCount 2, the first use leaves the cell with one child; the
            // second brings it to two and the cell is removed from the free list and Boosters,
            // then destroyed.
            if (boosterCellView.ChildrenViews.Count >= boosterMatch3.AddBoostersCount || _randomBoosterFuncBoosters.Count == 0)
            {

                _boostersFreeViews.Remove(boosterCellView);
                Boosters.Remove(boosterCellView);
                Destroy(boosterCellView.gameObject);
                BoostersGrid.repositionNow = true;
            }
        }

        /// <summary>
        /// Builds a fresh model for boosterId from its repository node and replaces the model
        /// stored for that booster view before animating it into targetView.
        /// </summary>
        private void RechargeBooster(UiBoosterCellView targetView, string boosterId, float timeWait)
        {
            var boosterMatch3View = _stateManager.Views.Match3View.BoosterMatch3View[boosterId];
            var boosterNode = _boostersNode.GetNode(boosterId);
            var boosterMatch3 = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), boosterNode.GetString("type"), _map, boosterId, boosterNode, _stateManager.Player);
            _boostersMatch3[boosterMatch3View] = boosterMatch3;
            StartCoroutine(AnimationRecharge(targetView, boosterMatch3, timeWait));
        }

        /// <summary>
        /// A positive timeWait delays, plays PVPChange and waits 0.2 s before the swap; with 0 the
        /// cell is set at once. Either way the cell ends ready at cooldown 0.
        /// </summary>
        private IEnumerator AnimationRecharge(UiBoosterCellView targetView, BoosterMatch3 boosterMatch3, float timeWait)
        {
            if(timeWait > 0)
                yield return new WaitForSeconds(timeWait);
            if(timeWait > 0)
                targetView.PlayState("PVPChange");
            if (timeWait > 0)
                yield return new WaitForSeconds(0.2f);
            targetView.SetBooster(boosterMatch3);
            targetView.SetCooldownImmediatly(0, true, BoostersGrid);
            Boosters[targetView] = 0;
        }

        /// <summary>
        /// Rebuilds a spent free booster. Locked cells and cells without a booster view are left
        /// alone; otherwise the cell gets a fresh model for the same id and its Cooldown is written
        /// to Boosters.
        /// </summary>
        private void FillFreeBoosters(UiBoosterCellView cellView)
        {
            if (cellView.IsLocked) return;
            var boosterMatch3View = cellView.BoosterView;
            if (boosterMatch3View == null) return;
            var boosterNode = _boostersNode.GetNode(boosterMatch3View.Id);
            BoosterMatch3 boosterMatch3 = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), boosterNode.GetString("type"), _map, boosterMatch3View.Id, boosterNode, _stateManager.Player);
            _boostersMatch3[boosterMatch3View] = boosterMatch3;
            cellView.SetBooster(boosterMatch3);
            Boosters[cellView] = cellView.Cooldown;
            cellView.SetColldown(cellView.Cooldown);
        }

        /// <summary>
        /// While a booster runs, every cell is inactive.
        /// </summary>
        private void OnStartMadeBooster(UiBoosterCellView cell)
        {
            foreach (var booster in Boosters)
            {
                booster.Key.SetActive(false);
            }
        }

        /// <summary>
        /// On a successful use, a ResetAllCooldown booster sets every other cell to 0, then the
        /// ActionName extra runs. A free cell whose booster is no longer set and that is still in
        /// Boosters gets its cooldown and a fresh model; ContainsKey skips cells the action just
        /// removed.
        /// </summary>
        private void OnFinishedMadeBooster(UiBoosterCellView cell, bool isActive)
        {
            if (isActive)
            {
                if (cell.BoosterView.ResetAllCooldown)
                {
                    // Keys are copied because values are written while iterating.
                    foreach (var uiBoosterCellView in Boosters.Keys.ToList())
                    {
                        if (uiBoosterCellView != cell)
                        {
                            uiBoosterCellView.SetColldown(0);
                            Boosters[uiBoosterCellView] = 0;
                        }
                    }
                }

                if (_boosterActions.ContainsKey(cell.BoosterView.ActionName))
                    _boosterActions[cell.BoosterView.ActionName](cell);
            }

            if (cell.BoosterView.IsFree && !cell.BoosterSeted && Boosters.ContainsKey(cell))
            {
                Boosters[cell] = cell.Cooldown;
                cell.SetColldown(cell.Cooldown);
                FillFreeBoosters(cell);
            }

            foreach (var booster in Boosters)
            {
                booster.Key.SetActive(true);
            }
        }

        /// <summary>
        /// Cells stay inactive from the start of a turn until OnEndTurn.
        /// </summary>
        private void OnStartTurn(CoreParams cp, IModelParams modelParams)
        {
            var postMoveCost = modelParams as Match3MapParams;
            _changeStep = postMoveCost != null && postMoveCost.MoveCost > 0;
            foreach (var booster in Boosters)
            {
                // Cached targets are cleared every turn because the board has changed. Every
                // cell's non-null BoosterView must be a key in _boostersMatch3.
                if (booster.Key.BoosterView != null)
                    _boostersMatch3[booster.Key.BoosterView].ClearCachedCells();
                booster.Key.SetActive(false);
            }
        }

        private void OnEndTurn(CoreParams cp, IModelParams modelParams)
        {
            foreach (var uiBoosterCellView in _boostersFreeViews)
            {
                if (uiBoosterCellView.BoosterView == null)
                    FillFreeBoosters(uiBoosterCellView);
            }

            // Iterates a copy of the keys, since assigning dictionary values during enumeration
            // throws. Example: a cell at 2 becomes 1 after a turn with move cost, stays 2 after
            // one without, and cells at -1 or 0 are unchanged.
            var boosters = Boosters.Keys.ToList();
            foreach (var booster in boosters)
            {
                if (Boosters[booster] > 0 && _changeStep)
                    Boosters[booster]--;
                booster.SetColldown(Boosters[booster]);
                booster.SetActive(true);
            }
            _changeStep = false;
        }

        /// <summary>
        /// Detaches the turn handlers so the map stops calling this view, then empties the lookups.
        /// </summary>
        private void OnDestroy()
        {
            if (_map != null)
            {
                _map.Event.Detach(_map.Match3MapEvent.startTurn, OnStartTurn);
                _map.Event.Detach(_map.Match3MapEvent.endTurn, OnEndTurn);
            }
            _map = null;
            if (Boosters != null)
                Boosters.Clear();
            if (_boostersMatch3 != null)
                _boostersMatch3.Clear();
        }
	}
}
