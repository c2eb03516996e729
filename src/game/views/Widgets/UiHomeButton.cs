/*
 * Decides in Init whether the home button can be used. When the player's version check
 * "pvp_start_c" passes, the button stays locked until tutorial "2" is completed; otherwise it is
 * unlocked. LockedObject is shown exactly when IsEnabled is false.
 */
using UnityEngine;


using Assets.game.stateManager;

namespace Assets.game.views.Widgets
{
    public class UiHomeButton : MonoBehaviour
    {
        public GameObject LockedObject;

        private StateManager _stateManager;

        public bool IsEnabled { get; private set; }

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            if (_stateManager.Player.Versions.Check("pvp_start_c"))
            {
                var blocked = !_stateManager.Player.Tutorials["2"].IsCompleted();
                LockedObject.SetActive(blocked);
                IsEnabled = !blocked;
            }
            else
            {
                LockedObject.SetActive(false);
                IsEnabled = true;
            }
        }
    }
}
