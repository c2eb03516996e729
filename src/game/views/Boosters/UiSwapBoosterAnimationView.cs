/*
 * Handles the swap booster's two-cell selection from pointer input and drives each selected
 * element's teleport start and cancel animations. Each update compares the mouse or touch state
 * with the stored pressed flag: while held, a hover overlay follows the pointer, and on release
 * the cell under it is treated as a click. A click is first appended to TargetCells and then
 * reconciled. It is kept and its element starts teleporting, it cancels a matching earlier pick,
 * or it replaces one of two existing picks. The selection is ready once it holds at least two
 * cells.
 */
using System;
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Boosters
{
    internal class UiSwapBoosterAnimationView : UiBoosterAnimationView
    {
        public override bool CheckTargetCells()
        {
            return TargetCells.Count >= 2;
        }

        /// <summary>
        /// _isPressed is the held state seen last frame, _pressCellId is not read in this class,
        /// and _pressOldCellId is the cell carrying the hover overlay, or -1 when none.
        /// </summary>
        private bool _isPressed;
        private int _pressCellId;
        private int _pressOldCellId = -1;

        protected override void OnUpdate(int cellId)
        {
            if (Input.GetMouseButton(0) || Input.touchCount > 0)
            {
                PressCell(cellId, true);
            }
            else
            {
                PressCell(cellId, false);
            }
        }

        private void PressCell(int cellId, bool isDown)
        {
            // Only a change of state does work here. Going down records the starting cell in
            // _oldCell, and going up clears the hover overlay and clicks the release cell
            // immediately.
            if (_isPressed != isDown)
            {
                _isPressed = isDown;
                if (!_isPressed)
                {
                    if (_pressOldCellId != -1)
                    {
                        HideOverlayCell(_pressOldCellId);
                    }
                    _pressOldCellId = -1;
                    ClickedCell(cellId, true);
                }
                else
                {
                    _oldCell = cellId;
                }
            }
            else if (isDown)
            {
                // While the button stays down, the hover overlay moves from the previous cell to
                // the current one. Off the field (-1) it is only removed.
                if (_pressOldCellId != -1)
                {
                    HideOverlayCell(_pressOldCellId);
                }

                if (cellId != -1)
                    ShowOverlay(cellId);
                _pressOldCellId = cellId;
            }
        }

        public override void ClickedCell(int cellId, bool isImmediately)
        {
            if (cellId == -1)
            {
                HideOverlay(isImmediately);
                foreach (var id in TargetCells)
                {
                    ShowOverlay(id, isImmediately);
                }
                return;
            }

            // The cell is appended before any checks, so the branches below see it as the last
            // entry and must remove it again when it is rejected.
            TargetCells.Add(cellId);
            HideOverlay(isImmediately);

            var cell = _map[cellId];
            if (_map.CanSwap(cell))
            {
                if (TargetCells.Count == 2)
                {
                    // Clicking the same cell twice, for example [6, 6], deselects it: its teleport
                    // animation is cancelled and the selection empties.
                    if (TargetCells[0] == TargetCells[1])
                    {
                        var el = _fieldView.Model[TargetCells[0]].Element;
                        _fieldView.Elements[el].TeleportCancelInAnimation();
                        TargetCells.Clear();
                        return;
                    }
                }
                else if (TargetCells.Count == 3)
                {
                    // A third click that repeats a picked cell deselects that cell. The two Remove
                    // calls drop both copies of its id, so [3, 8, 3] becomes [8], and that
                    // element's animation is cancelled.
                    if (TargetCells[2] == TargetCells[0])
                    {
                        var el = _fieldView.Model[TargetCells[0]].Element;
                        _fieldView.Elements[el].TeleportCancelInAnimation();
                        TargetCells.Remove(cellId);
                        TargetCells.Remove(cellId);

                        foreach (var id in TargetCells)
                        {
                            ShowOverlay(id, isImmediately);
                        }

                        return;
                    }
                    if (TargetCells[2] == TargetCells[1])
                    {
                        var el = _fieldView.Model[TargetCells[1]].Element;
                        _fieldView.Elements[el].TeleportCancelInAnimation();
                        TargetCells.Remove(cellId);
                        TargetCells.Remove(cellId);

                        foreach (var id in TargetCells)
                        {
                            ShowOverlay(id, isImmediately);
                        }
                        return;
                    }
                    // With a new third cell, one old pick is dropped. It is the first pick unless
                    // the press began on a selected cell other than the new one. For example, [5,
                    // 8] plus 12 pressed from 8 leaves [5, 12], while a press from anywhere else
                    // leaves [8, 12].
                    var firstIndex = TargetCells[0];
                    if (TargetCells.Contains(_oldCell) && _oldCell != cellId)
                    {
                        firstIndex = _oldCell;
                    }
                    var firstElement = _fieldView.Model[firstIndex].Element;
                    _fieldView.Elements[firstElement].TeleportCancelInAnimation();
                    TargetCells.Remove(firstIndex);

                    var secondElement = _fieldView.Model[cellId].Element;
                    _fieldView.Elements[secondElement].TeleportStartInAnimation();

                    foreach (var id in TargetCells)
                    {
                        ShowOverlay(id, isImmediately);
                    }

                    return;
                }
                var element = _fieldView.Model[cellId].Element;
                _fieldView.Elements[element].TeleportStartInAnimation();
            }
            else
            {
                // A cell that cannot be swapped is taken back out, so it never counts toward the
                // two cells CheckTargetCells needs.
                TargetCells.Remove(cellId);
            }

            foreach (var id in TargetCells)
            {
                ShowOverlay(id, isImmediately);
            }
        }

        protected override void OnViewDestroed()
        {
            base.OnViewDestroed();
            if (_fieldView == null)
            {
                return;
            }

            // If the booster was never started, every selected element is still animating as
            // picked, so each one's teleport is cancelled before the view goes away.
            if (!IsStarted)
            {
                if (TargetCells.Count > 0)
                {
                    foreach (var id in TargetCells)
                    {
                        var element = _fieldView.Model[id].Element;
                        _fieldView.Elements[element].TeleportCancelInAnimation();
                    }
                }
            }
        }
    }
}
