/*
 * Extends the not-light button with four assignable fields: two objects, a label and a sprite. It
 * adds no behaviour of its own.
 */
namespace Assets.game.views.Buttons
{
    using UnityEngine;

    public class UiButtonControllerAttention : UiButtonControllerNotLight
    {
        public GameObject AttentionObject;
        public GameObject LockedObject;

        public UILabel LockedObjectText;
        public UISprite LockedObjectSprite;
    }
}
