/*
 * Plays the line-damage booster effect. Init places the view at a cell taken from the first column
 * or first row, Animate plays the sound and particles for two seconds, and stopping destroys the
 * view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using Assets.game.match3.model.boosters;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class LineDamageBoosterAnimationView : BoosterAnimationView
    {
        public ParticleSystem Particles;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var lineDamageBooster = _booster as LineDamageBooster;
            var map = _fieldView.Model;
            // For direction "h" the index is the Cols[0] entry at the target cell's row; otherwise
            // it is the Rows[0] entry at the target cell's column. The effect is positioned at
            // that cell.
            var index = lineDamageBooster.Direction == "h" ? map.Cols[0][map[_targetCells[0]].Row] : map.Rows[0][map[_targetCells[0]].Col];
            transform.localPosition = ElementView.TransformIndexToPosition(index);
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            // OnFinishing comes before the particles start, so the signal goes out at once while
            // the view lives two more seconds.
            OnFinishing();
            Particles.gameObject.SetActive(true);
            Particles.Play();
            yield return new WaitForSeconds(2f);
            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
