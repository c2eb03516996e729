/*
 * Shows one task's outcome in a result dialog, either as a score counter or as an element picture
 * with a done/required count, and colors the count by whether the task is complete. Init picks the
 * layout from the task's view id, fills the matching label and, for element tasks, calls
 * InitContent to place a copy of the element prefab under TaskPlacer. InitCustom does the same for
 * any sprite key, with optional counts. InitContent reads _stateManager, so both entry points set
 * that field before calling it.
 */
using Assets.game.models;
using Assets.game.models.tasks;
using Assets.game.modelsView.match3.elements;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiResultTargetView : MonoBehaviour
    {
        public UIWidget Root;
        public UISprite Background;

        public GameObject ScoreObject;
        public UILabel ScoreLabel;

        public GameObject TaskObject;
        public GameObject TaskPlacer;
        public UILabel TaskCount;

        public Color CountTopColorСomplete;
        public Color CountBottomColorСomplete;
        public Color CountEffectColorСomplete;

        public Color CountTopColorIncomplete;
        public Color CountBottomColorIncomplete;
        public Color CountEffectColorIncomplete;

        private StateManager _stateManager;
        private bool _byScore;

        public void Init(StateManager stateManager, TaskModel taskModel)
        {
            _stateManager = stateManager;
            // Only the view id "score" selects the score layout; every other id is treated as an
            // element task, and its sprite key is looked up in the elements view table.
            _byScore = taskModel.ViewId == "score";

            ScoreObject.SetActive(_byScore);
            TaskObject.SetActive(!_byScore);

            if (_byScore)
            {
                ScoreLabel.text = GameHelper.GetDigitString(taskModel.Amount) + "/" + GameHelper.GetDigitString(taskModel.Value);
            }
            else
            {
                TaskCount.text = GameHelper.GetDigitString(taskModel.Amount) + "/" + GameHelper.GetDigitString(taskModel.Value);

                InitContent(taskModel.GetSpriteKey());
            }

            // Each of the three color pairs is written to both labels, including the hidden one,
            // so the result depends only on IsComplete; for example, an incomplete task gets the
            // three Incomplete colors on ScoreLabel and TaskCount alike.
            var currentColor = !taskModel.IsComplete ? CountTopColorIncomplete : CountTopColorСomplete;
            ScoreLabel.gradientTop = currentColor;
            TaskCount.gradientTop = currentColor;

            currentColor = !taskModel.IsComplete ? CountBottomColorIncomplete : CountBottomColorСomplete;
            ScoreLabel.gradientBottom = currentColor;
            TaskCount.gradientBottom = currentColor;

            currentColor = !taskModel.IsComplete ? CountEffectColorIncomplete : CountEffectColorСomplete;
            ScoreLabel.effectColor = currentColor;
            TaskCount.effectColor = currentColor;
        }

        public void InitCustom(StateManager stateManager, string spriteKey, int doneAmount = 0, int commonAmount = 0)
        {
            _stateManager = stateManager;

            ScoreObject.SetActive(false);
            TaskObject.SetActive(true);

            InitContent(spriteKey);

            // A commonAmount of 0, which is the default, hides the counter instead of showing
            // "0/0", and doneAmount is then ignored; otherwise both numbers are printed as plain
            // integers, without GetDigitString.
            if (commonAmount == 0)
            {
                TaskCount.enabled = false;
            }
            else
            {
                TaskCount.text = doneAmount + "/" + commonAmount;
            }
        }

        /// <summary>
        /// Creates the prefab "element_" + spriteKey inside TaskPlacer, moves all of its renderers
        /// (inactive ones included) to the Default sorting layer and raises each order by 50, then
        /// applies boss sizing taken from the element's view data.
        /// </summary>
        private void InitContent(string spriteKey)
        {
            var elementView = _stateManager.Views.Match3View.ElementsView[spriteKey];

            var content = _stateManager.Display.AddChild(TaskPlacer, "element_" + spriteKey);
            var renderers = content.GetComponentsInChildren<Renderer>(true);

            foreach (var renderer in renderers)
            {
                renderer.sortingLayerName = "Default";
                renderer.sortingOrder += 50;
            }

            // The copied prefab may carry a building view, an element view, both or neither; each
            // one that is present gets SpecialDestroy, which is why both lookups are null-checked.
            var uiBuildingView = content.GetComponent<UiBuildingView>();
            if (uiBuildingView != null)
            {
                uiBuildingView.SpecialDestroy();
            }

            var elementView1 = content.GetComponent<ElementView>();
            if (elementView1 != null)
            {
                elementView1.SpecialDestroy();
            }

            // Boss elements shrink the whole placer by MinScale and shift the copy by minus its
            // center; for example, CenterWidth 100 and CenterHeight 60 put it at (-100, -60) in
            // placer space. Root widens by OffsetSize on every call, so calling this twice widens
            // it twice.
            if (elementView.IsBoss)
            {
                TaskPlacer.transform.localScale = Vector3.one * elementView.MinScale;
                content.transform.localPosition = new Vector3(-elementView.CenterWidth, -elementView.CenterHeight);
                Root.width += elementView.OffsetSize;
            }
        }
    }
}
