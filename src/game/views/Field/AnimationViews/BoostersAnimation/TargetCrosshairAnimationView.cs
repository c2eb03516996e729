/*
 * Shows a crosshair over the single cell given by the "target_cell" parameter, 20 units below the
 * cell's position, and destroys itself when stopped.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class TargetCrosshairAnimationView : AnimationView
    {
        private int _targetCell;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _targetCell = GetParam<int>("target_cell");
            transform.localPosition = ElementView.TransformIndexToPosition(_targetCell) + new Vector3(0,-20,0);
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
