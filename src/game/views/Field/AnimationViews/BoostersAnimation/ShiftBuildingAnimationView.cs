/*
 * Animates the booster that moves a building element to another cell. When the booster can
 * activate, Init finds the destination cell from the element's links and the second target cell;
 * otherwise it stops at once. Animate runs the teleport-in, teleport-out and end animations on the
 * element's view and hides its booster effect, then shows it again at the destination. It signals
 * OnFinishing at 1.9 s and stops at 3.4 s.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.stateManager;
using UnityEngine;
using Match3Cell = Assets.game.match3.model.Match3Cell;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ShiftBuildingAnimationView : BoosterAnimationView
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

                LinkDirection? crossDirection = null;

                // Searches the element's linked cells for the first one whose CheckCrossLink with
                // the second target cell gives a direction. That direction then indexes
                // ElementsLinks of the element's own cell to get the destination.
                foreach (var directDirection in _element.LinkedCells)
                {
                    crossDirection = _fieldView.Model[directDirection].CheckCrossLink(_fieldView.Model[_targetCells[1]]);
                    if (crossDirection != null)
                        break;
                }
                var to = _element.Cell.ElementsLinks[(int) crossDirection.Value];
                _cellTo = _fieldView.Model[to];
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
            // The element's booster effect fades out during the move; after the teleport it is
            // moved to the destination cell and faded back in.
            if (view.EffectBooster != null)
            {
                view.EffectBooster.Fade(false);
            }
            yield return new WaitForSeconds(1.1f);

            view.TeleportOutAnimation();
            if (view.EffectBooster != null)
            {
                view.EffectBooster.UpdatePosition(view.Model, _cellTo.Id);
                view.EffectBooster.Fade(true);
            }
            yield return new WaitForSeconds(0.8f);
            
            // Signalled 1.9 s in, before the end animation; the view stays 1.5 s more until Stop.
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
