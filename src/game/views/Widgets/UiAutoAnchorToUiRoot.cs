namespace Assets.game.views.Widgets
{
    using UnityEngine;

    /// <summary>
    /// Якорит виджет к основному рут виджету NGUI, чтобы все правильно отображалось на любом экране и не прыгало во время загрузки
    /// </summary>
    public class UiAutoAnchorToUiRoot : MonoBehaviour
    {
        private UIRoot _uiRoot;

        private void OnEnable()
        {
            if (this._uiRoot == null)
            {
                // The search starts at the parent, and the root found is cached for later enables.
                this._uiRoot = NGUITools.FindInParents<UIRoot>(this.transform.parent);
            }

            if (this._uiRoot != null)
            {
                var widget = this.GetComponent<UIWidget>();

                if (widget != null)
                {
                    widget.SetAnchor(this._uiRoot.gameObject);
                    // Anchors are updated at once so the widget does not appear in the wrong place
                    // for a frame.
                    widget.UpdateAnchors();
                }
            }
        }
    }
}
