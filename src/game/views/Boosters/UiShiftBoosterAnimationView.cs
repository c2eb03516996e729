/*
 * Handles the shift booster's cell selection by building on the swap booster's press and release
 * tracking while replacing how clicks are handled. The first pick must be a building, other than a
 * spike trap, that the booster can highlight targets for; it becomes the single source cell, and a
 * green prompt asks for a direction. A later click on one of that source's highlight targets
 * becomes the second cell. Any other click only hides that cell's overlay, and after every change
 * the overlays are redrawn for the current selection.
 */
using System.Linq;
using Assets.game.views.Boosters;
using UnityEngine;

namespace Assets.game.views.Boosters
{
    internal class UiShiftBoosterAnimationView : UiSwapBoosterAnimationView
    {
        public override void ClickedCell(int cellId, bool isImmediately)
        {
            HideOverlay(isImmediately);

            if (cellId == -1)
            {
                foreach (var id in TargetCells)
                {
                    ShowOverlay(id, isImmediately);
                }
                return;
            }

            // A valid building always restarts the selection with itself as the source. With no
            // selection it is added, with one cell it replaces it, and with a source and a
            // direction, such as [4, 9] then clicking building 7, the list becomes [7].
            if (_map.IsAnyBuilding(_map[cellId]) && !_map.IsSpikeTrap(_map[cellId]))
            {
                var array = _boosterMatch3.GetTargetCellsForHilight(new System.Collections.Generic.List<int> { cellId });

                if (array.Count > 0)
                {
                    if (TargetCells.Count == 0)
                    {
                        TargetCells.Add(cellId);
                    }
                    else if (TargetCells.Count == 1)
                    {
                        TargetCells[0] = cellId;
                    }
                    else
                    {
                        TargetCells.Clear();
                        TargetCells.Add(cellId);
                    }
                    _stateManager.Display.ShowHUDText(Localization.Get("ui_select_direction"), Color.green, new Vector3(100, 300));
                }
                else
                {
                    HideOverlayCell(cellId);
                }
            }
            else if (TargetCells.Count > 0)
            {
                var array = _boosterMatch3.GetTargetCellsForHilight(TargetCells);

                // The highlight list holds map cells rather than ids, so the clicked id is looked
                // up in the map before the check.
                if (array.Contains(_map[cellId]))
                {
                    // Only one direction is kept: the second click appends it, and any later valid
                    // click overwrites index 1.
                    if (TargetCells.Count == 1)
                    {
                        TargetCells.Add(cellId);
                    }
                    else
                    {
                        TargetCells[1] = cellId;
                    }
                }
                else
                {
                    HideOverlayCell(cellId);
                }
            }
            else
            {
                HideOverlayCell(cellId);
            }

            foreach (var id in TargetCells)
            {
                ShowOverlay(id, isImmediately);
            }
        }

        /// <summary>
        /// This empty override means neither the swap view's teleport cancellation nor the base
        /// class cleanup runs for this booster.
        /// </summary>
        protected override void OnViewDestroed()
        {
        }
    }
}
