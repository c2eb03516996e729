/*
 * In Init, collects the building element views standing on the cells that the booster marks for
 * its first target. When played, it only plays the sound and stops at once, and OnStopped destroys
 * the view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.stateManager;
using Assets.game.views.Field.ElementControllers;
using Assets.game.views.Field.ElementsViews;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class BuildingSilenceBoosterAnimationView : BoosterAnimationView
    {
        private List<BuildingElementView> _elementsViews;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _elementsViews = new List<BuildingElementView>();
            List<Match3Cell> cells = _booster.GetCellsForView(_targetCells[0]);
            Match3Map map = _fieldView.Model;
            foreach (Match3Cell cell in cells)
            {
                // Empty cells are skipped, and because of the as cast, an element view that is not
                // a BuildingElementView is added as null.
                if (map.NotEmpty(cell))
                {
                    _elementsViews.Add(_fieldView.Elements[cell.Element] as BuildingElementView);
                }
            }
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            Stop();
            yield break;
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
