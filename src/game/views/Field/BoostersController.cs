/*
 * Keeps the totem booster views attached to each field cell and lays them out around that cell.
 * Adding or removing a view updates that cell's list and re-runs the layout, which places one to
 * three views at fixed offsets and raises their sorting order above the cell's. When a view is
 * added, its renderers' sorting orders are recorded, so each layout adds its offset to those base
 * values instead of stacking offsets.
 */
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.views.Field.AnimationViews;
using UnityEngine;

namespace Assets.game.views.Field
{
    public class BoostersController
    {
        /// <summary>
        /// Views per cell, in the order they were added; a view's index picks its slot in the
        /// layout.
        /// </summary>
        private readonly Dictionary<Match3Cell, List<AnimationView>> _boosterTotemViews =
            new Dictionary<Match3Cell, List<AnimationView>>();

        /// <summary>
        /// Base sorting order of every renderer under a view, recorded when the view is added.
        /// </summary>
        private readonly Dictionary<AnimationView, Dictionary<Renderer, int>> _viewsOrder =
            new Dictionary<AnimationView, Dictionary<Renderer, int>>();

        public void SetTotemBooster(Match3Cell cell, AnimationView view)
        {
            if (!_boosterTotemViews.ContainsKey(cell))
            {
                _boosterTotemViews[cell] = new List<AnimationView>();
            }

            _boosterTotemViews[cell].Add(view);
            // Must run before UpdateBoosterPositions, which looks up this view in _viewsOrder.
            InitSpriteRenderOrder(view);
            UpdateBoosterPositions(cell);
        }

        public void RemoveTotemBooster(Match3Cell cell, AnimationView view)
        {
            // An unknown cell gets an empty list, so the layout lookup below does not throw.
            if (!_boosterTotemViews.ContainsKey(cell))
            {
                _boosterTotemViews[cell] = new List<AnimationView>();
            }

            // The remaining views move down one index and so take the next layout's slots for that
            // count.
            _boosterTotemViews[cell].Remove(view);
            UpdateBoosterPositions(cell);
        }

        public void UpdateBoosterPositions(Match3Cell cell)
        {
            Vector3 cellPosition = ElementView.TransformIndexToPosition(cell.Id);
            const float delta = 35f;
            // Base order for the cell position; views go 20, 30 and 40 above it by index, so later
            // views draw over earlier ones.
            var order = ElementView.GetSortingOrder(cellPosition, true);
            AnimationView view;
            // With zero or with four or more views, no case matches and no view is moved.
            switch (_boosterTotemViews[cell].Count)
            {
                case 1:
                    view = _boosterTotemViews[cell][0];
                    // With delta 35, a single view sits at (35, -15) from the cell centre,
                    // upright.
                    view.transform.localPosition = cellPosition + new Vector3(delta, -15f);
                    view.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                    SetSpriteRenderOrder(view, order + 20);
                    break;
                case 2:
                    view = _boosterTotemViews[cell][0];
                    view.transform.localPosition = cellPosition + new Vector3(delta, -15f);
                    view.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                    SetSpriteRenderOrder(view, order + 20);

                    view = _boosterTotemViews[cell][1];
                    view.transform.localPosition = cellPosition + new Vector3(-delta, -15f);
                    view.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                    SetSpriteRenderOrder(view, order + 30);
                    break;
                // With three views, the first two rise to y = 10 and tilt 12 degrees outward, and
                // the third takes the bottom centre and draws on top.
                case 3:
                    view = _boosterTotemViews[cell][0];
                    view.transform.localPosition = cellPosition + new Vector3(delta, 10f);
                    view.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -12f));
                    SetSpriteRenderOrder(view, order + 20);

                    view = _boosterTotemViews[cell][1];
                    view.transform.localPosition = cellPosition + new Vector3(-delta, 10f);
                    view.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 12f));
                    SetSpriteRenderOrder(view, order + 30);

                    view = _boosterTotemViews[cell][2];
                    view.transform.localPosition = cellPosition + new Vector3(0f, -15f);
                    SetSpriteRenderOrder(view, order + 40);
                    break;
            }
        }

        private void SetSpriteRenderOrder(AnimationView view, int count)
        {
            // The indexer throws if the view was never passed through InitSpriteRenderOrder.
            var orderDictionary = _viewsOrder[view];
            foreach (var kv in orderDictionary)
            {
                // The base value plus the offset, not the current value: a renderer recorded at 2
                // with offset order + 30 always ends at order + 32, however often the layout runs.
                kv.Key.sortingOrder = kv.Value + count;
            }
        }

        private void InitSpriteRenderOrder(AnimationView view)
        {
            var orderDictionary = new Dictionary<Renderer, int>();
            // true includes inactive children, so renderers that are hidden now also get their
            // order recorded.
            var renderers = view.gameObject.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                orderDictionary[renderer] = renderer.sortingOrder;
            }

            // Adding the same view again overwrites its record with the current, already offset
            // orders.
            _viewsOrder[view] = orderDictionary;
        }
    }
}
