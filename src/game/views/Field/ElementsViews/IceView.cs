/*
 * Shows an ice element whose sprite sits in the "Cells" sorting layer, with a fixed sorting order
 * taken from its cell, and plays an explosion effect on request. The effect prefab loads through a
 * callback. It is placed at this view's position under this view's parent, and it destroys itself
 * once its animation reports finished.
 */
using Assets.game.match3.model.elements;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.modelsView.content;
using Assets.AssetLib;
using Assets.game.views.Field.AnimationViews;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews {

    public class IceView : ElementView {

        public SpriteRenderer MainSprite;
        AnimationView _fx;

        public override void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView) {
            base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
            IsUpdateSortingOrder = false;
            // Turning off sorting updates keeps this order fixed. Cell 3, for example, gets 600.
            SetSortingOrder(200 * _model.Cell.Id);
        }

        public override void CreateSpecialEffect() {
            var contentView = _stateManager.Views.ContentsView["fx_explosion"];

            // Read before the load so that the callback parents the effect to the transform this
            // view had when the effect was requested.
            var parentTransform = transform.parent;
            AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), (obj) => {
                var prefab = obj as GameObject;

                var go = Instantiate(prefab) as GameObject;
                go.transform.parent = parentTransform;

                var fx = go.GetComponent<AnimationView>();
                fx.Init(_stateManager, new Dictionary<string, object>() {
                    {"field_view", _fieldView},
                    {"element_view", this}
                });

                fx.transform.position = transform.position;
                fx.transform.localScale = Vector3.one;
                fx.transform.localRotation = Quaternion.identity;

                fx.Play();
                fx.OnFinished += DestroyEffect;
                _fx = fx;
            }, false);
        }

        void DestroyEffect(AnimationView sender) {
            _fx.DoDestroy();
        }

        protected override void CreateBatchSprite(StateManager stateManager, ElementBase model) {
            var sprite = stateManager.Display.BatchController.GetSprite("buildings", model.SpriteKey);

            // The sprite comes from the "buildings" batch and the renderer stays disabled. The
            // view counts as batched only when both the sprite and the renderer exist.
            if (sprite != null && _mainSprite != null) {
                _mainSprite.sprite = sprite;
                _mainSprite.enabled = false;
                _mainSprite.sortingLayerName = "Cells";
                _mainSprite.transform.localPosition = Vector3.zero;

                _batched = true;
            }
        }

    }
}
