/*
 * Animates a swap booster: the elements on the first two target cells each teleport to the other's
 * cell, and after 2.2 s the view stops and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class SwapBoosterAnimationView : BoosterAnimationView
    {
        private Match3Cell _cellFirst;
        private Match3Cell _cellSecond;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _cellFirst = _booster.Map[_targetCells[0]];
            _cellSecond = _booster.Map[_targetCells[1]];
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            // A cell with no element is skipped, so a single element can teleport into an empty
            // cell on its own.
            if (_cellFirst.Element != null)
                _fieldView.Elements[_cellFirst.Element].TeleportInAnimation(_cellSecond.Id);
            if (_cellSecond.Element != null)
                _fieldView.Elements[_cellSecond.Element].TeleportInAnimation(_cellFirst.Id);

            yield return new WaitForSeconds(2.2f);
            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
