/*
 * Shows the defeat dialog for a balloon PvE battle. Init reads the map, the battle and the
 * optional forcibly flag from Param, picks the message and target list from notDoneState, and adds
 * a continue button. Continue and close both lead to OnOkClicked, which fails the map unless it
 * was won or the end was forced, then opens the main screen. OnRetryClicked either opens the
 * energy dialog or retries the battle after this dialog is destroyed.
 */
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using UnityEngine;

namespace Assets.game.Components
{
    public class UiPveBalloonLooseDialog : UiDialogController
    {
        public GameObject NextButtonPlacer;
        public GameObject TargetPlacer;
        public GameObject TaskItemPrefab;
        public GameObject TasksObject;
        public UILabel NotDoneLabel;

        private Match3Map _map;
        private PveBattle _pveBattle;
        private bool _isForcibly;
        private bool _isRetryClicked;
        /// <summary>
        /// These are one-shot guards for retry and leave; the retry guard is released again when
        /// the energy dialog closes.
        /// </summary>
        private bool _isOkClicked;

        protected override void Init()
        {
            base.Init();
            ClearWaitDialogs = true;
            _map = (Match3Map) Param["Match3Map"];
            _pveBattle = (PveBattle) Param["battle"];
            // A missing forcibly key counts as false.
            _isForcibly = Param.ContainsKey("forcibly") && (bool) Param["forcibly"];
            if (TaskItemPrefab.layer != TargetPlacer.layer)
            {
                NGUITools.SetLayer(TaskItemPrefab, TargetPlacer.layer);
            }

            HeadLabel.text = Localization.Get("ui-defeat");

            // notDoneState is stored as an int; a value that matches no case leaves the label and
            // target list as the prefab has them.
            BalloonLooseState notDoneState = (BalloonLooseState) (int) Param["notDoneState"];
            switch (notDoneState)
            {
                case BalloonLooseState.DefeatChest:
                    NotDoneLabel.text = Localization.Get("ui-balloon_defeat_chest");
                    InitTasks();
                    break;
                case BalloonLooseState.DefeatPlates:
                    NotDoneLabel.text = Localization.Get("ui-balloon_defeat_plates");
                    // A plates defeat shows a single ice target instead of the map's tasks.
                    InitTasks(false);
                    break;
                case BalloonLooseState.DefeatEmpty:
                    NotDoneLabel.text = Localization.Get("ui-balloon_defeat_empty");
                    InitTasks();
                    break;
            }

            InitButtons();
        }

        private void InitButtons()
        {
            ButtonPlacer buttonPlacer = NextButtonPlacer.GetComponent<ButtonPlacer>();
            GameObject nextGo =
                StateManager.Display.AddChild(NextButtonPlacer,
                    "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            UiButtonTextController buttonController = nextGo.GetComponent<UiButtonTextController>();
            buttonController.Init(StateManager, buttonPlacer);
            buttonController.TextLabel.text = Localization.Get("ui-continue");
            buttonController.ChangeState(ButtonColor.Green);
            UIEventListener.Get(nextGo).onClickCustom += OnHomeClicked;
        }

        /// <summary>
        /// With platesCleared true, adds one target view per map task; otherwise it adds one custom
        /// ice view with zero values.
        /// </summary>
        private void InitTasks(bool platesCleared = true)
        {
            if (platesCleared)
            {
                foreach (var task in _map.Tasks)
                {
                    GameObject taskGameObject = NGUITools.AddChild(TargetPlacer, TaskItemPrefab);
                    UiResultTargetView taskView = taskGameObject.GetComponent<UiResultTargetView>();
                    taskView.Init(StateManager, task);
                }
            }
            else
            {
                GameObject taskGameObject = NGUITools.AddChild(TargetPlacer, TaskItemPrefab);
                UiResultTargetView taskView = taskGameObject.GetComponent<UiResultTargetView>();
                taskView.InitCustom(StateManager,"ice", 0, 0);
            }
        }

        public void OnRetryClicked(GameObject go)
        {
            if (_isRetryClicked)
                return;
            
            _isRetryClicked = true;
            // When FailPrice.Check fails, the energy dialog opens and the guard resets once that
            // dialog is destroyed, which allows another try; otherwise Retry is queued to run
            // after this dialog is destroyed.
            if (!_pveBattle.FailPrice.Check())
            {
                UiDialogController dialog = StateManager.Display.ShowDialog("UIPveEnergyDialog");
                dialog.OnDestroyedDialog += () => _isRetryClicked = false;
            }
            else
            {
                OnDestroyedDialog += Retry;
                Hide();
            }
        }

        private void OnHomeClicked(GameObject go)
        {
            OnOkClicked(false);
        }

        public override void OnCloseClicked(GameObject go)
        {
            OnOkClicked();
        }

        public void OnOkClicked(bool isClose = true)
        {
            if (_isOkClicked)
                return;
            _isOkClicked = true;
            
            // A won map or a forced end skips Fail; the guard above keeps a second call from
            // reaching _map after it is cleared.
            if (!_map.GameVictory && !_isForcibly)
            {
                _map.Fail();
            }
            StateManager.Display.ShowScreen("UIMainScreenView");
            _map = null;
        }

        void Retry()
        {
            // Outside a forced end the map is failed before the retry, the same as when leaving.
            if (!_isForcibly)
            {
                _map.Fail();
                _map = null;
            }
            // The current screen must be a UiBattleScreenView, or this cast throws.
            UiBattleScreenView battleScreenView = (UiBattleScreenView) StateManager.Display.CurrentScreen;
            battleScreenView.Retry(1);
        }
    }
}
