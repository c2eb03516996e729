/*
 * Adds a pirate figure on top of a building view. After the base Init, a copy of PiratePrefab is
 * placed under PirateParentTransform at the configured offset and its animations are set. Its
 * sprites are then raised in sorting order according to the building's row.
 */
using Assets.AssetLib;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews {
    public class PirateBuildingElementView : BuildingElementView {

        public GameObject PiratePrefab;
        public Transform PirateParentTransform;
        public int xOffset;
        public int yOffset;
        private BoardingElementView _pirateController;
        private int _addSpriteOffset;

        public override void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView) {
            base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
            InstantiatePirate();
        }

        private void InstantiatePirate() {
            GameObject instantiatedPirate = Instantiate(PiratePrefab, Vector3.zero, Quaternion.identity) as GameObject;

            if (instantiatedPirate != null) {
                instantiatedPirate.transform.parent = PirateParentTransform;
                instantiatedPirate.transform.localScale = Vector3.one;
                instantiatedPirate.transform.localPosition = new Vector3(xOffset, yOffset, 0);
                _pirateController = instantiatedPirate.GetComponent<BoardingElementView>();
                _pirateController.SetAnimations();
                _addSpriteOffset = 20;
                SpriteRenderer[] renderers = instantiatedPirate.GetComponentsInChildren<SpriteRenderer>();
                foreach (var rend in renderers) {
                    // Each child sprite's own order is raised by 20 plus SpriteOffset times this
                    // building's row position, which keeps the sprites' order relative to each
                    // other within the pirate.
                    rend.sortingOrder += _addSpriteOffset + ElementView.SpriteOffset * (int)ElementView.GetRowPosition(transform.localPosition);
                }
            }
        }

        /// <summary>
        /// Empty, so calls here skip the base default state.
        /// </summary>
        public override void PlayDefaultState() {
        }
    }
}
