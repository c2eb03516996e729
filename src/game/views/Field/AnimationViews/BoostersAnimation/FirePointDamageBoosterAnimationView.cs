/*
 * Plays a fire particle effect on the first cell the booster picks for its target. Animate calls
 * OnFinishing after a short wait and Stop 1.5 s later, and OnStopped destroys the view.
 */
using System.Collections;
using System.Linq;
using Assets.game.match3.model;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class FirePointDamageBoosterAnimationView : BoosterAnimationView
    {

        public ParticleSystem Particles;

        private float _time;

        private bool _needPass;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // _needPass marks that there is nothing to show, because there are no target cells or
            // no cells for the first target; it makes Animate stop at once.
            if (!_targetCells.Any())
            {
                _needPass = true;
                return;
            }
            var cellsForView = _booster.GetCellsForView(_targetCells[0]);
            if (cellsForView.Count == 0)
            {
                _needPass = true;
                return;
            }
            Match3Cell cell = cellsForView[0];

            int col = cell.Col;
            int row = cell.Row;
            Vector2 offset = new Vector2((float)col, (float)row);
            Vector3 position = ElementView.TransformColRowToPosition(offset);
            transform.localPosition = position;

            // The particles stay hidden until Animate runs.
            Particles.gameObject.SetActive(false);
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            // The pass path plays the sound but stops without calling OnFinishing.
            if (_needPass)
            {
                Stop();
                yield break;
            }

            Particles.gameObject.SetActive(true);
            Particles.Play();

            yield return new WaitForSeconds(_time + 0.3f);
            OnFinishing();
            yield return new WaitForSeconds(1.5f);

            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
