/*
 * Animates the booster that teleports a building to a cell picked by the booster. Init takes the
 * element on the first target cell and the destination, or stops if the booster cannot activate.
 * Animate teleports the element and moves its booster effect along. It signals OnFinishing at 1.9
 * s and stops at 3.4 s.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.stateManager;
using UnityEngine;
using UniLinq;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class TeleportRandomBuildingAnimationView : BoosterAnimationView
    {
        private ElementBase _element;
        private Match3Cell _cellTo;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            if (_booster.CheckActivate(_targetCells))
            {
                var cell = _booster.Map[_targetCells[0]];
                _element = cell.Element;

                // The cast means the booster must be a TeleportRandomBuildingBooster, and First
                // takes the first cell of its list as the destination.
                _cellTo = (_booster as TeleportRandomBuildingBooster).GetCellsForView(cell.Id).First();
            }
            else
            {
                Stop();
            }
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            var view = _fieldView.Elements[_element];
            view.TeleportInAnimation(_cellTo.Id);
            if (view.EffectBooster != null)
            {
                view.EffectBooster.Fade(false);
            }
            yield return new WaitForSeconds(1.1f);

            view.TeleportOutAnimation();
            // The effect was faded out for the move; once the element is out, it is repositioned
            // at the destination and faded back in.
            if (view.EffectBooster != null)
            {
                view.EffectBooster.UpdatePosition(view.Model, _cellTo.Id);
                view.EffectBooster.Fade(true);
            }
            yield return new WaitForSeconds(0.8f);

            OnFinishing();

            yield return new WaitForSeconds(0.3f);

            view.TeleportOutEndAnimation();

            yield return new WaitForSeconds(1.2f);

            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
