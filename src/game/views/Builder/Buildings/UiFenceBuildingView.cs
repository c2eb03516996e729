/*
 * Picks which of five fence renderers a fence shows, based on whether fence views sit in the grid
 * cell to its right and in the cell above it. Placement through OnSetObject and the throttled
 * OnUpdate both lead to RecalculateCompositeSprite. That method finds neighbours in the shared
 * Cells list using the row width SizeMap[0], then enables exactly one renderer. A newly placed
 * fence also asks the fence in the preceding cell to recalculate, because that fence now has a
 * right neighbour.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Builder.Buildings {
    public class UiFenceBuildingView : UiBuildingView {
        /// <summary>
        /// FenceCtr is shown when both right and top neighbours exist, FenceCt for top only,
        /// FenceCr for right only and FenceC for neither. FenceDefault is the neighbour-free look
        /// used in the air and in shop or unlock panels.
        /// </summary>
        public Renderer FenceDefault;
        public Renderer FenceCtr;
        public Renderer FenceCt;
        public Renderer FenceCr;
        public Renderer FenceC;

        private UiFenceBuildingView _rightView;
        private UiFenceBuildingView _topView;

        /// <summary>
        /// False until the first OnSetObject; that first call resets to the default sprite and
        /// refreshes the left neighbour instead of recalculating itself.
        /// </summary>
        private bool _spawned = false;
        private bool _lockedUpdate = false;
        private bool _onAir = false;
        private bool _inited = false;
        private float _timeToUpdate;

        public override void Init(StateManager stateManager, Dictionary<string, object> param) {
            base.Init(stateManager, param);
            if (UiBuilderView.InventoryMode) {
                InventoryMode = true;
                OnSetObject(true);
            }
            var cellId = InventoryMode ? ValidCellId : Building.Cells[0];
            // Shifts every renderer by the cell index modulo eight, e.g. cell 13 adds 5, so higher
            // cells within each run of eight draw on top.
            AddSortingOffset(cellId % 8);
            EnableSelectedSprite(FenceC);

            // A random first delay between 0 and 1 second staggers fences created together, so
            // they do not all recalculate on the same frame.
            _timeToUpdate = Random.Range(0.0f, 1.0f);
            _inited = true;
        }

        protected override void OnSetObject(bool onAir) {
            _onAir = onAir;
            // Fallback used when the building has no cells yet.
            var buildingCell = 12;
            if (Building != null && Building.Cells.Count > 0) {
                buildingCell = Building.Cells[0];
            }

            if (Cells == null) {
                TurnOffAllSpritesButDefault();
                return;
            }

            if (_spawned) {
                var cellId = InventoryMode ? ValidCellId : buildingCell;
                AddSortingOffset(cellId % 8);
                RecalculateCompositeSprite();
            } else {
                TurnOffAllSpritesButDefault();

                var cellId = InventoryMode ? ValidCellId : buildingCell;
                // The fence in cell cellId - 1 gains this one as its right neighbour, so it must
                // redraw; cell 0 has no such cell.
                if (cellId > 0) {
                    var r = Cells[cellId - 1].BuildingPlace.GetComponentInChildren<UiFenceBuildingView>();
                    if (r != null) {
                        r.RecalculateCompositeSprite();
                    }
                }
                _spawned = true;
            }

            if (onAir) {
                TurnOffAllSpritesButDefault();
                
                var cellId = InventoryMode ? ValidCellId : buildingCell;
                if (cellId > 0) {
                    var r = Cells[cellId - 1].BuildingPlace.GetComponentInChildren<UiFenceBuildingView>();
                    if (r != null) {
                        r.RecalculateCompositeSprite();
                    }
                }
            }
        }

        protected override void OnUpdate() {
            base.OnUpdate();

            if (!_inited) {
                return;
            }

            InventoryMode = UiBuilderView.InventoryMode;
            if (Cells == null || (!InventoryMode && Building.Cells.Count == 0)) {
                return;
            }

            // Neighbour checks run at most every 0.2 seconds. In normal mode they need no drag, no
            // lock and no air state; in inventory mode only the airborne fence recalculates.
            if (_timeToUpdate <= 0f) {
                if (!IsDrag) {
                    if (!_lockedUpdate && !_onAir && !InventoryMode) {
                        RecalculateCompositeSprite();
                    }
                }
                if (InventoryMode) {
                    if (_onAir) {
                        RecalculateCompositeSprite();
                    }
                }
                _timeToUpdate = 0.2f;
            }
            _timeToUpdate -= Time.deltaTime;
        }

        /// <summary>
        /// Adds to each renderer's current order rather than setting it, so every call shifts the
        /// orders again.
        /// </summary>
        private void AddSortingOffset(int offset)
        {
            FenceCtr.sortingOrder += offset;
            FenceCt.sortingOrder += offset;
            FenceCr.sortingOrder += offset;
            FenceC.sortingOrder += offset;
            FenceDefault.sortingOrder += offset;
        }

        public void RecalculateCompositeSprite() {
            // Inventory mode uses the valid drop cell; otherwise NewCellId is used when positive,
            // falling back to the building's first cell.
            var cellId = InventoryMode ? ValidCellId : NewCellId <= 0 ? Building.Cells[0] : NewCellId;
            _rightView = null;
            _topView = null;

            // The right neighbour must stay in the same row. With width 8, cell 15 gives 16, and
            // 16 % 8 == 0, so no neighbour is taken; cell 14 checks cell 15.
            if (cellId + 1 >= 0 && cellId + 1 < Cells.Count && (cellId + 1) % SizeMap[0] != 0) {
                _rightView = Cells[cellId + 1].BuildingPlace.GetComponentInChildren<UiFenceBuildingView>();
            }

            // The top neighbour is one row back, e.g. cell 15 with width 8 checks cell 7; cells in
            // the first row have none.
            if ((cellId - SizeMap[0] >= 0 && cellId - SizeMap[0] < Cells.Count)) {
                _topView = Cells[cellId - SizeMap[0]].BuildingPlace.GetComponentInChildren<UiFenceBuildingView>();
            }

            if (FenceCtr == null) {
                return;
            }

            if (_rightView != null && _topView != null) {
                EnableSelectedSprite(FenceCtr);
            } else if (_topView != null) {
                EnableSelectedSprite(FenceCt);
            } else if (_rightView != null) {
                EnableSelectedSprite(FenceCr);
            } else {
                EnableSelectedSprite(FenceC);
            }
        }

        /// <summary>
        /// Turns all five off and then the given one on, so exactly one renderer is visible
        /// afterwards.
        /// </summary>
        private void EnableSelectedSprite(Renderer sprite) {
            FenceCtr.enabled = false;
            FenceCt.enabled = false;
            FenceCr.enabled = false;
            FenceC.enabled = false;
            FenceDefault.enabled = false;

            sprite.enabled = true;
        }

        public void TurnOffAllSpritesButDefault() {
            if (FenceCtr == null) {
                return;
            }

            EnableSelectedSprite(FenceDefault);
        }

        public override void ShopItemPrepare(float additionalScale = 1.0f) {
            TurnOffAllSpritesButDefault();
            base.ShopItemPrepare(additionalScale);
        }

        public override void UnlockedViewItemPrepare(int panelOffset) {
            TurnOffAllSpritesButDefault();
            base.UnlockedViewItemPrepare(panelOffset);
        }

        /// <summary>
        /// Recomputes the sprite from the current neighbours before the base recovery runs.
        /// </summary>
        public override void RecoverBuilding(float yieldTime = 1.5f) {
            RecalculateCompositeSprite();
            base.RecoverBuilding(yieldTime);
        }
    }
}
