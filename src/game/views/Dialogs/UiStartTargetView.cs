/*
 * Shows one level goal before play starts. Score tasks show the target value; element tasks show
 * the element's localized description and a copy of its prefab under TaskPlacer. Everything
 * happens in Init, and the only state kept is the layout flag.
 */
using Assets.game.modelsView.match3.elements;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Field;
using UnityEngine;
using MonoBehaviour = UnityEngine.MonoBehaviour;

namespace Assets.game.views.Dialogs
{
    using models.tasks;

    public class UiStartTargetView : MonoBehaviour
    {
        public UIWidget Root;

        public GameObject ScoreObject;
        public UILabel ScoreLabel;

        public GameObject TaskObject;
        public GameObject TaskPlacer;
        public UILabel TaskDescription;

        private bool _byScore;

        public void Init(StateManager stateManager, Task task, int parentPanelOrder = 0)
        {
            _byScore = task.ViewId == "score";

            ScoreObject.SetActive(_byScore);
            TaskObject.SetActive(!_byScore);

            if (_byScore)
            {
                // Both labels are null-checked, so prefab variants without them still work.
                if (ScoreLabel != null)
                {
                    ScoreLabel.text = GameHelper.GetDigitString(task.Value);
                }
            }
            else
            {
                var elementView = stateManager.Views.Match3View.ElementsView[task.ElementVewId];

                if (TaskDescription != null)
                {
                    TaskDescription.text = Localization.Get(elementView.DescriptionTasks);
                }

                var content = stateManager.Display.AddChild(TaskPlacer, "element_" + task.ElementVewId);
                var renderers = content.GetComponentsInChildren<Renderer>(true);

                foreach (var renderer in renderers)
                {
                    renderer.sortingLayerName = "Default";
                    // Renderers are raised above the parent panel: with parentPanelOrder 10, a
                    // renderer at order 5 ends at 35.
                    renderer.sortingOrder += parentPanelOrder + 20;
                }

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

                // Boss elements shrink the placer by MinScale, shift the copy by minus its center
                // and widen Root by OffsetSize; a second call would widen Root again.
                if (elementView.IsBoss)
                {
                    TaskPlacer.transform.localScale = Vector3.one*elementView.MinScale;
                    content.transform.localPosition = new Vector3(-elementView.CenterWidth, -elementView.CenterHeight);
                    Root.width += elementView.OffsetSize;
                }
            }
        }
    }
}
