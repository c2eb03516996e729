/*
 * A shop category button holding a category id: clicks report that id through OnClickAction, and
 * other methods set the badge count, the attention arrow and a greyed or full-colour look.
 */
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Inventory
{
    public class UiShopCategoryButtonView : MonoBehaviour
    {
        public string Id { get; private set; }
        public GameObject ButtonObject;
        public GameObject ArrowGameObject;
        public UiButtonController Button;
        public UILabel AllowBuildingsLabel;
        public GameObject BadgeGameObject;
        public UISprite BtnSprite;
        public UISprite BtnIcon;
        public Animation AnimationButton;

        public System.Action<string> OnClickAction;

        public void Init(StateManager stateManager, string id)
        {
            Id = id;
            Button.Init(stateManager);

            // Each Init call adds another handler, so repeated Init calls raise OnClickAction more
            // than once per click.
            UIEventListener.Get(ButtonObject).onClickCustom += (go) =>
            {
                if (OnClickAction != null)
                {
                    OnClickAction.Invoke(Id);
                }
            };
        }

        public void SetBadgeAmount(int amount)
        {
            AllowBuildingsLabel.text = amount.ToString();
            // The label always shows the amount, but the badge appears only for amounts above
            // zero.
            BadgeGameObject.SetActive(amount > 0);
        }

        public void ArrowSetActive(bool active)
        {
            ArrowGameObject.SetActive(active);
            // The Animation component is disabled with the arrow so the attention loop stops when
            // hidden.
            AnimationButton.enabled = active;
            if (active)
            {
                AnimationButton.Play("Attention_UIShopCategory");
            }
        }

        public void SetActiveIcon(bool active)
        {
            BtnIcon.color = active ? Color.white : Color.grey;
            // The icon depth stays one above the sprite in both states (9 over 8, or 5 over 4), so
            // the icon is always drawn on top.
            BtnIcon.depth = active ? 9 : 5;

            BtnSprite.color = active ? Color.white : Color.grey;
            BtnSprite.depth = active ? 8 : 4;
        }
    }
}
