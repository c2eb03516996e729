/*
 * A selectable booster icon. Init hooks a click listener on the item's own GameObject; each click
 * flips Selected and shows or hides SelectedIcon to match. SetEmpty hides the count and the buy
 * button and tints the icon grey.
 */
using assets.framework.core.events;
using assets.framework.models.users;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiAvailableBoosterView : MonoBehaviour
    {
        public UISprite IconSprite;
        public GameObject BuyBtn;
        public GameObject Count;
        public UILabel CountLabel;
        public GameObject SelectedIcon;

        public bool Selected { get; private set; }

        public string BoosterId { get; private set; }

        public void Init(StateManager stateManager, string boosterId)
        {
            // The listener sits on the root object, so a click anywhere on the item toggles
            // selection.
            UIEventListener.Get(gameObject).onClickCustom += OnAvailableBoosterClick;
        }

        public void SetEmpty()
        {
            Count.SetActive(false);
            BuyBtn.SetActive(false);

            IconSprite.color = Color.grey;
        }

        private void OnAvailableBoosterClick(GameObject go)
        {
            // Each click flips the state, so two clicks return to unselected; after every click
            // SelectedIcon mirrors Selected.
            Selected = !Selected;
            SelectedIcon.SetActive(Selected);
        }
    }
}
