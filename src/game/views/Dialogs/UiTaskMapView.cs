/*
 * Fills one task item in a map battle popup. It plays the "showItem" animation if one exists and
 * clears the labels. Score tasks then get the star and formatted score text, while other tasks go
 * to SetAnyTask, which sets the title, the count and a scaled copy of the element prefab.
 * SetAnyTask reads the fields that Init stores.
 */
using Assets.game.models.tasks;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiTaskMapView : MonoBehaviour
    {
        public UISprite Background;

        public UILabel AmountLabel;

        public UILabel Title;

        public UILabel ScoreLabel;
        public UISprite StarSprite;

        public GameObject PlacerWidget;

        private StateManager _stateManager;
        private Task _task;
        private int _scoreTask;
        private int border = 40;

        public void Init(StateManager stateManager, Task task, BattleView battleView)
        {
            _stateManager = stateManager;
            _task = task;

            var animation = GetComponent<Animation>();

            if (animation != null)
            {
                animation.Play("showItem");
            }

            // All three labels are cleared first, so any label the chosen branch doesn't write
            // stays empty.
            AmountLabel.text = string.Empty;
            ScoreLabel.text = string.Empty;
            Title.text = string.Empty;

            if (task.ViewId == "score")
            {
                StarSprite.enabled = true;
                // The localized "ui-get_score" format receives the task value as its {0} argument.
                ScoreLabel.text = string.Format(Localization.Get("ui-get_score"), task.Value);
            }
            else
            {
                SetAnyTask();
            }
        }

        /// <summary>
        /// Sets the title only when the element has a description key, and the "X" count only for
        /// non-boss elements. It adds the prefab only if content exists under "element_" + id;
        /// otherwise it returns with just the labels set.
        /// </summary>
        protected void SetAnyTask()
        {
            StarSprite.enabled = false;

            var elementView = _stateManager.Views.Match3View.ElementsView[_task.ElementVewId];

            if (!string.IsNullOrEmpty(elementView.DescriptionTasks))
            {
                Title.text = Localization.Get(elementView.DescriptionTasks);
            }

            var contentKey = "element_" + _task.ElementVewId;

            if (!elementView.IsBoss)
            {
                AmountLabel.text = "X" + _task.Value;
            }

            if (!_stateManager.Views.ContentsView.Exist(contentKey))
            {
                return;
            }

            var content = _stateManager.Display.AddChild(PlacerWidget, contentKey);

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

            // Scales the copy itself rather than the placer, keeping z at 1.
            content.transform.localScale = new Vector3(elementView.MinScale, elementView.MinScale, 1);

            if (elementView.IsBoss)
            {
                // For example, MinScale 0.5, CenterWidth 100 and CenterHeight 40 give (-50 + 90,
                // -20 + 10) = (40, -10).
                content.transform.localPosition = new Vector3(-elementView.MinScale * elementView.CenterWidth + 90
                    , -elementView.MinScale * elementView.CenterHeight + 10);
            }
        }
    }
}
