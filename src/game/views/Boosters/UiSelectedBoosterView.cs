/*
 * Shows one chosen booster with confirm and exit buttons. Init stores the state manager and
 * booster view, places a BoosterViewObject for the booster under BoosterPlacer, then subscribes
 * the button handlers.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.events;
using Assets.game.stateManager;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.views.Boosters
{
    public class UiSelectedBoosterView : MonoBehaviour
    {
		public GameObject BoosterPlacer;
		public GameObject ConfirmButton;
		public GameObject ExitButton;

        private StateManager _stateManager;
        private BoosterMatch3View _boosterMatch3View;

        /// <summary>
        /// Both arguments must be stored before InitBooster, which reads them; each call adds
        /// another booster object and another click subscription.
        /// </summary>
        public void Init(StateManager stateManager, BoosterMatch3View boosterMatch3View)
        {
            _stateManager = stateManager;
            _boosterMatch3View = boosterMatch3View;
            InitBooster();
            InitButtons();
        }

        private void InitBooster()
        {
            var boosterViewGo = _stateManager.Display.AddChild(BoosterPlacer, "BoosterViewObject");
            var boosterView = boosterViewGo.GetComponent<BoosterViewObject>();
            // Shown with 0 as the third argument, where UiBoostersView passes 120.
            boosterView.SetBooster(_stateManager, _boosterMatch3View, 0);
        }

        private void InitButtons()
        {
            UIEventListener.Get(ConfirmButton).onClickCustom += OnConfirmClick;
            UIEventListener.Get(ExitButton).onClickCustom += OnExitClick;
        }

        private void OnConfirmClick(GameObject go)
        {
        }

        private void OnExitClick(GameObject go)
        {
			
        }
    }
}
