/*
 * Shows a small task icon with its count. The amount label is shown only for values above 1,
 * prefixed with "*", and the icon comes from the "task_" + ViewId content entry when that entry
 * exists.
 */
using Assets.game.models.tasks;
using Assets.game.modelsView.content;
using Assets.game.stateManager;

namespace Assets.game.views.Dialogs
{
    using UnityEngine;

    public class UiTaskView : MonoBehaviour
    {
        private Task _task;

        public UILabel AmountLabel;

        public UISprite IconSprite;

        public void Init(StateManager stateManager, Task task)
        {
            _task = task;
            // A Value of 1 or less hides the label, but the text is still written, so a value of 1
            // shows nothing.
            AmountLabel.enabled = _task.Value > 1;
            AmountLabel.text = "*" + _task.Value;

            SetIcon(stateManager);
        }

        protected void SetIcon(StateManager stateManager)
        {
            // If there is no "task_" + ViewId content entry, the method returns and IconSprite
            // keeps the atlas and sprite it already had.
            if (!stateManager.Views.ContentsView.Exist(string.Format("task_{0}", _task.ViewId)))
            {
                return;
            }

            var contentKey = string.Format("task_{0}", _task.ViewId);

            if (stateManager.Views.ContentsView.Exist(contentKey))
            {
                var view = stateManager.Views.ContentsView[contentKey];
                IconSprite.atlas = stateManager.Display.LoadAtlas(view);
                IconSprite.spriteName = view.Sprite;
            }
            else
            {
                var view = stateManager.Views.ContentsView["task_sprite"];
                IconSprite.atlas = stateManager.Display.LoadAtlas(view);
                IconSprite.spriteName = string.Format("task-{0}", _task.ViewId);
            }
        }
    }
}
