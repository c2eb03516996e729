/*
 * Briefly shows a strip listing the goals of a battle, taking the model and view model from the
 * dialog params. If the view has no tasks, it destroys itself before base initialization.
 * Otherwise it fills one task view per task in LoadContent and hides after three seconds or on the
 * first tap, whichever comes first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.Components;

namespace Assets.game.views.Dialogs
{
    public class UiLevelTasksStripDialog : UiDialogController
    {
        public GameObject TaskPrefab;
        public UITable TasksRoot;
        public Assets.framework.models.pve_maps.zones.battles.PveBattle Model { get; private set; }
        public Assets.game.modelsView.pve_maps.zones.battles.BattleView ViewModel { get; private set; }
        private Coroutine _delayerHide;

        protected override void Init()
        {
            // Both params are cast directly, so a missing key or a wrong type fails here.
            Model = (Assets.framework.models.pve_maps.zones.battles.PveBattle) Param["battle"];
            ViewModel = (Assets.game.modelsView.pve_maps.zones.battles.BattleView) Param["battleView"];

            // Set before base.Init, like the early exit below, so the base initialization uses
            // these animation names.
            ShowAnimation = "showLevelTasksStripDialog";
            HideAnimation = "hideLevelTasksStripDialog";

            // An empty task list destroys the dialog without running base.Init or starting the
            // hide timer.
            if (!ViewModel.Tasks.Any())
            {
                DoDestroy(true);
                return;
            }

            base.Init();

            DialogBackground.CloseButton.SetActive(false);

            DialogBackground.TitleLabel.text = Localization.Get("ui-level-goals");

            // The handle is kept so a tap can cancel the timer before it calls Hide.
            _delayerHide = StartCoroutine(DelayedHide(3f));

            UIEventListener.Get(gameObject).onClickCustom += OnLevelTasksStripDialogClick;
        }

        /// <summary>
        /// One task view is created per task and given the panel's sorting order;
        /// TasksRoot.Reposition runs after a frame has passed since the children were added, and
        /// another frame is waited after it.
        /// </summary>
        protected override IEnumerator LoadContent()
        {
            foreach (var task in ViewModel.Tasks)
            {
                var go = NGUITools.AddChild(TasksRoot.gameObject, TaskPrefab);
                var view = go.GetComponent<UiStartTargetView>();
                view.Init(StateManager, task.Value, Panel.sortingOrder);
            }

            yield return new WaitForEndOfFrame();
            TasksRoot.Reposition();
            yield return new WaitForEndOfFrame();
        }

        public IEnumerator DelayedHide(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            Hide();
        }

        /// <summary>
        /// Stops the pending timed hide, so a tap leads to one Hide call rather than two.
        /// </summary>
        private void OnLevelTasksStripDialogClick(GameObject go)
        {
            if (_delayerHide != null)
                StopCoroutine(_delayerHide);

            Hide();
        }
    }
}
