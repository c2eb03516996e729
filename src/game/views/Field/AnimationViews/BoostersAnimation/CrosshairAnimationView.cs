/*
 * Places a crosshair 20 units below the first cell the booster picks for its target, or stops
 * during Init when there are no target cells. It keeps the base Animate and destroys itself once
 * stopped.
 */
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class CrosshairAnimationView : BoosterAnimationView
    {
	    
        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            if (_targetCells.Count > 0)
            {
                var cells = _booster.GetCellsForView(_targetCells[0]);
                transform.localPosition = ElementView.TransformIndexToPosition(cells[0].Id) + new Vector3(0,-20,0);
            }
	        else
	        {
		        Stop();
	        }
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
	    
    }
}
