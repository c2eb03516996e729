/*
 * Replaces the hover and press target scales with inspector vectors. They are applied in
 * InnerInit, so Awake's defaults hold until Init runs. With ResetScaleOnDragOut, BeforeUpdate
 * cancels the pressed state once the pointer leaves, and the animation moves to its release
 * branch. SetAngle sets RotationRoot's Z rotation and keeps X and Y.
 */
namespace Assets.game.views.Buttons
{
    using UnityEngine;

    public class UiButtonControllerScaleModRotated : UiButtonController
    {
        public GameObject RotationRoot;
        public Vector2 HoveredScale;
        public Vector2 PressedScale;

        public UISprite ResourceIcon;

        protected override void InnerInit()
        {
            base.InnerInit();

            // Z stays 1. An inspector vector left at zero makes the matching target scale 0.
            this._hoveredScale = new Vector3(this.HoveredScale.x, this.HoveredScale.y, 1f);
            this._pressedScale = new Vector3(this.PressedScale.x, this.PressedScale.y, 1f);
        }

        protected override void BeforeUpdate()
        {
            if (this.ResetScaleOnDragOut && this._pressed)
            {
                if (UICamera.hoveredObject != gameObject)
                {
                    this._pressed = false;
                }
            }
        }

        public void SetAngle(float angle)
        {
            // Without a RotationRoot, the call is ignored.
            if (this.RotationRoot == null)
            {
                return;
            }

            var vec = this.RotationRoot.transform.localEulerAngles;
            vec.z = angle;
            this.RotationRoot.transform.localEulerAngles = vec;
        }
    }
}
