/*
 * A standalone MonoBehaviour, not derived from the button controller. Init runs the overridable
 * InnerInit, which here resets RootObject's scale to 1, then sets _initialized and raises
 * OnInitCompletedAction. The widget argument is only forwarded to InnerInit for subclasses.
 */
namespace Assets.game.views.Buttons
{
    using System;
    using UnityEngine;

    public class UiButtonControllerEventScaleModRotated : MonoBehaviour
    {
        public Action OnInitCompletedAction;
        public Transform RootObject;

        public GameObject PlacerForObject;

        public GameObject Background;

        protected bool _initialized;

        public void Init(UIWidget widget = null)
        {
            this.InnerInit(widget);

            this._initialized = true;
            if (this.OnInitCompletedAction != null)
            {
                this.OnInitCompletedAction();
            }
        }

        protected virtual void InnerInit(UIWidget widget = null)
        {
            if (this.RootObject != null)
            {
                this.RootObject.localScale = Vector3.one;
            }
        }
    }
}
