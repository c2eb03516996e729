/*
 * Shows or hides the gate's right-hand part depending on whether the cell linked to the right
 * holds a fence element, and keeps that choice current as the field changes. Init subscribes to
 * the field view's element-destroyed and animation-finished events, and both rerun the same check.
 * SetDestroyState removes those handlers again. The destroy effect is lifted above the gate, and
 * damage visuals come from activating children that already exist in the prefab.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.ElementsViews;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews {
    public class GateView : BuildingElementView {

        public Renderer GateRightPart;
        private ElementBase _elementRight;

        public override void Init(StateManager sm, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView) {
            base.Init(sm, map, model, initCell, fromCreater, fieldView);
            InitSpites();
            _fieldView.OnElementsDestroy += OnDestroyElement;
            _fieldView.OnFinishAnimation += OnFinishAnimation;
        }

        /// <summary>
        /// Rechecks only when the destroyed element is the fence cached by the last check, so other
        /// removals leave the right part as it is.
        /// </summary>
        void OnDestroyElement(ElementBase Element) {
            if (null != _elementRight && Element == _elementRight)
            {
                InitSpites();
            }
        }

        void OnFinishAnimation() {
            InitSpites();
        }

        protected override void CreateFXDestroy() {
            base.CreateFXDestroy();
            if (_fxExplosion != null) _fxExplosion.transform.localPosition += new Vector3(0f, 30f);
        }

        void InitSpites() {
            // A link of -1 means there is no cell to the right. The part shows only when that cell
            // holds an element whose Category is "fence".
            bool rightActive = (_model.Cell.ElementsLinks[(int)LinkDirection.Right] != -1 && _map[_model.Cell.ElementsLinks[(int)LinkDirection.Right]].Element != null && _map[_model.Cell.ElementsLinks[(int)LinkDirection.Right]].Element.Category == "fence");
            _elementRight = (rightActive) ? _map[_model.Cell.ElementsLinks[(int)LinkDirection.Right]].Element : null;
            GateRightPart.enabled = rightActive;
        }

        protected override void SetDestroyState() {
            base.SetDestroyState();
            if (_fieldView != null) {
                _fieldView.OnElementsDestroy -= OnDestroyElement;
                _fieldView.OnFinishAnimation -= OnFinishAnimation;
            }
        }

        /// <summary>
        /// Activates each child sprite whose object name contains "Damage", searching inactive
        /// children too, instead of creating a new object.
        /// </summary>
        protected override void InstantiateDamagePrefab() {
            SpriteRenderer[] rends = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var rend in rends) {
                if (rend.gameObject.name.Contains("Damage")) {
                    rend.gameObject.SetActive(true);
                }
            }
        }

    }
}
