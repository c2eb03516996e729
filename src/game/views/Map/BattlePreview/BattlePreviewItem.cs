/*
 * Draws a small, fading grid preview of a battle's match-3 field. Init builds one cell per board
 * position, and Prepare marks the cells a battle's hint elements cover. Show and Hide fade the
 * root widget in and out. A finished hide raises OnItemDisabled, which a pool uses to take the
 * item back.
 */
using Assets.game.match3.model;
using Assets.game.stateManager;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.game.views.Map.BattlePreview
{
    public class BattlePreviewItem : MonoBehaviour
    {
        public UIWidget Root;
        public UIGrid Grid;
        public GameObject CellPreview;

        public Action<BattlePreviewItem> OnItemDisabled;

        [HideInInspector]
        public GameObject CachedGo;
        [HideInInspector]
        public Transform CachedTransform;

        private bool _isShow;
        /// <summary>
        /// Cells are keyed by their row-major board index as a string, matching the keys of a
        /// battle's MapCells.
        /// </summary>
        private readonly Dictionary<string, BattlePreviewCell> _fieldList = new Dictionary<string, BattlePreviewCell>();

        private void Awake()
        {
            CachedTransform = transform;
            CachedGo = gameObject;
        }

        public void Init()
        {
            // One grid line per board row, so cell index i sits at row i / Width, column i %
            // Width.
            Grid.maxPerLine = Match3Map.Width;
            for (var i = 0; i < Match3Map.Height * Match3Map.Width; i++)
            {
                var cell = NGUITools.AddChild(Grid.gameObject, CellPreview).GetComponent<BattlePreviewCell>();
                cell.ActiveCell(true);
                cell.ActiveMark(false);
                cell.gameObject.SetActive(true);
                _fieldList.Add(i.ToString(), cell);
            }

            Grid.Reposition();
            // Items start invisible; Show fades them in.
            SetAlpha(0);
        }

        public void Prepare(StateManager stateManager, modelsView.pve_maps.zones.battles.BattleView battleView)
        {
            var elementManager = stateManager.Views.Match3View.ElementsView;
            foreach (var cellPair in battleView.MapCells)
            {
                var cell = cellPair.Value;
                // Empty and blocked positions are hidden entirely. Other empty element strings
                // leave the cell as Init or Reset set it.
                if (cell.Element == "emptycell" || cell.Element == "blocked_cell")
                {
                    _fieldList[cellPair.Key].ActiveCell(false);
                }
                else if (cell.Element != string.Empty)
                {
                    var element = elementManager[cell.Element];
                    // Elements not flagged for hints leave their cells untouched.
                    if(!element.ShowInHint) continue;

                    for (var i = 0; i < element.Width; i++)
                    {
                        for (var j = 0; j < element.Height; j++)
                        {
                            // Covers an element's footprint from its key position, going right by
                            // i and up a row for each j. For example, with Width 8, key "20", i 1
                            // and j 1 give index 13.
                            var cellIndex = (int.Parse(cellPair.Key) + i - j * Match3Map.Width).ToString();
                            _fieldList[cellIndex].ActiveCell(true);
                            _fieldList[cellIndex].ActiveMark(true);
                        }
                    }
                }
            }
        }

        private void SetAlpha(float alpha)
        {
            if (alpha > 1.0f)
                alpha = 1.0f;
            if (alpha < 0f)
                alpha = 0;
            Root.alpha = alpha;
        }

        /// <summary>
        /// Reactivates the object, which Reset deactivates when an item goes back to the pool.
        /// </summary>
        public void Show()
        {
            if (_isShow)
                return;

            _isShow = true;

            gameObject.SetActive(true);

            StopCoroutine(AnimateHide());
            StartCoroutine(AnimateShow());
        }

        public void Hide()
        {
            if (!_isShow)
                return;

            _isShow = false;

            StopCoroutine(AnimateShow());
            StartCoroutine(AnimateHide());
        }

        private IEnumerator AnimateShow()
        {
            // Each loop also tests _isShow, so a later Hide or Show ends this loop on its next
            // step. The fade from 0 to 1 takes about ten steps of 0.1.
            while (Root.alpha < 1 && _isShow)
            {
                SetAlpha(Root.alpha + 0.1f);
                yield return new WaitForSeconds(0.01f);
            }
        }

        private IEnumerator AnimateHide()
        {
            while (Root.alpha > 0 && !_isShow)
            {
                SetAlpha(Root.alpha - 0.1f);
                yield return new WaitForSeconds(0.01f);
            }
            // OnItemDisabled fires only if the item is still meant to be hidden once the fade
            // ends.
            if(!_isShow && OnItemDisabled != null)
                OnItemDisabled(this);
        }

        public void LocatePreview(GameObject bounds, Transform markerTransform)
        {
            CachedTransform.position = markerTransform.position;
            // Places the preview at a fixed offset from the marker.
            CachedTransform.localPosition += new Vector3(-120, 165);

            var boundsWidget = bounds.GetComponent<UIWidget>();
            // Takes the point half the bounds' width to the left of, and half its height above,
            // the bounds' local position. It converts that point to world space, then into the
            // preview's own space.
            var widgetBounds = bounds.transform.TransformPoint(bounds.transform.localPosition + new Vector3(-boundsWidget.width / 2f, boundsWidget.height / 2f));
            var shift = CachedTransform.InverseTransformPoint(widgetBounds);

            // If that point is less than 270 units above the preview, the preview is moved to a
            // lower offset, 110 below the point.
            if (shift.y < 270)
            {
                CachedTransform.position = markerTransform.position;
                CachedTransform.localPosition += new Vector3(-180, shift.y - 110);
            }

            // If the point's x is greater than -100 in the preview's space, the preview is pushed
            // right past the marker.
            if (shift.x > -100)
            {
                var realShift = markerTransform.position - CachedTransform.position;
                CachedTransform.localPosition += new Vector3(realShift.x + 360, 0);
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            _fieldList.Clear();
        }

        /// <summary>
        /// Makes the item ready for reuse: invisible, every cell shown with no mark, and the object
        /// inactive.
        /// </summary>
        public void Reset()
        {
            Root.alpha = 0;
            foreach (var cell in _fieldList)
            {
                cell.Value.ActiveCell(true);
                cell.Value.ActiveMark(false);
            }
            CachedGo.SetActive(false);
        }
    }
}
