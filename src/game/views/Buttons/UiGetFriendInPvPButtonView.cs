using Assets.framework.models.map;
using Assets.game.Components;
using UnityEngine;


namespace Assets.game.views.Buttons
{
    /// <summary>
    /// PvP variant of the button. The friend id is always replaced by empty, and the match only
    /// starts after the loader reports that the screen is ready.
    /// </summary>
    public class UiGetFriendInPvPButtonView : UiGetFriendButtonView
    {

        private bool _screenReady = false;

        public override void Init(stateManager.StateManager stateManager, string friendId, Assets.framework.models.heroes.Hero hero = null, bool test = false, bool showPrice = true)
        {
            // The price flag is not passed on, so the base default of showing the price always
            // applies.
            base.Init(stateManager, string.Empty, hero, false);
            GetFriend.OnLoaded += (param) =>
            {
                SetScreenReady(true);
            };
        }

        protected override void OnFindMatchClicked()
        {
            // In the tutorial, the click only advances the tutorial step and never starts a match.
            // Neither this nor a click before the screen is ready starts a search, so both release
            // the click lock that OnButtonClick set.
            if (StateManager.TutorialDirector.IsEnabled)
            {
                StateManager.TutorialDirector.SkipCondition("next_button_clicked");
                _buttonLock = false;
                return;
            }

            if (!_screenReady)
            {
                _buttonLock = false;
                return;
            }
            base.OnFindMatchClicked();
        }


        public void SetScreenReady(bool ready)
        {
            _screenReady = ready;
        }
    }
}
