/*
 * Plays a single-cell damage splash. Init positions it at the first target cell and mirrors it for
 * left-side columns. Animate plays the sound and particles, signals OnFinishing after 0.17 s and
 * stops 0.43 s later, which destroys the view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class PointDamageAnimationView : BoosterAnimationView
    {
        public ParticleSystem ParticleObject;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            var cell = _fieldView.Model[_targetCells[0]];

            // Columns 0 to 3 count as the left side; column 4 and beyond are not mirrored.
            var isOnTheLeft = cell.Col < 4 ? true : false;
            
            if(cell.IsEmpty)
            {
                transform.localPosition = ElementView.TransformIndexToPosition(cell.Id) + new Vector3(0,-20,0);
            }
            else
            {
                // For an occupied cell the offset is the element's center times 140, measured from
                // its anchor cell, minus 20 in y; a center of (0.5, 0.5) gives (70, 50).
                var dif = new Vector3(140*cell.Element.Center[0],140*cell.Element.Center[1]-20);
                transform.localPosition = ElementView.TransformIndexToPosition(cell.Element.Cell.Id) +dif;
            }
            var rotation = ParticleObject.gameObject.transform.localRotation.eulerAngles;
            
            // Flipping x mirrors the whole view, and the particle y rotation is negated to match,
            // so 30 becomes -30.
            if (isOnTheLeft)
            {
                transform.localScale = new Vector3(-1f, 1f, 1f);
                rotation.y = rotation.y * -1;
                ParticleObject.gameObject.transform.localRotation = Quaternion.Euler(rotation);
            }
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            ParticleObject.Play();
            yield return new WaitForSeconds(0.17f);
            OnFinishing();

            yield return new WaitForSeconds(0.43f);
            ParticleObject.Stop();

            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
