/*
 * Grows a vertical effect along the geomancer's line of cells. Init takes the smallest and largest
 * cell indices from the model's LinedCells and starts the view 70 units below the largest index's
 * position. It sets the growth limit to the row difference between those two cells. The Animate
 * coroutine then stretches the tile, raises its texture tiling and moves the view up in steps
 * until the tiling passes that limit.
 */
using Assets.game.match3.model;
using Assets.framework.models.pvp_maps;
using Assets.game.modelsView.resources;
using Assets.game.match3.model.elements.behaviours.other;
using Assets.AssetLib;
using Assets.game.modelsView.content;
using Assets.game.views.Field.AnimationViews;
using UniLinq;
using Assets.game.match3.model.elements;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;
using Assets.game.views.Field.ElementsViews;
using System.Collections;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews {
    public class GeomancerEffectElementView : ElementView {

        public Transform TransformTile;
        public SpriteRenderer RenderEffect;
        public ParticleSystem Particles;
        private Transform _casheTransform;

        private Vector3 _oldPos;
        private float _TilingY;
        private int _to;
        private int _maxCellsCount;

        public override void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView) {
            base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
            _casheTransform = transform;
            _TilingY = 0;
            var geomancerModel = _model as GeomancerEffect;
            _to = geomancerModel.LinedCells.Min();
            var from = geomancerModel.LinedCells.Max();
            _oldPos = TransformIndexToPosition(from);
            _oldPos.y -= 70; 
            _casheTransform.localPosition = _oldPos;
            // Example: if the largest index is in row 7 and the smallest in row 3, the limit is 4.
            // The loop then runs nine steps and stops once tiling reaches 4.5, leaving the view
            // 630 units above its start.
            _maxCellsCount = map[from].Row - map[_to].Row;
            StartCoroutine(Animate());
        }

        IEnumerator Animate() {
            do {
                yield return new WaitForSeconds(0.001f);
                _TilingY += 0.5f;
                RenderEffect.material.SetFloat("_TilingY", _TilingY);
                var scale = TransformTile.localScale;
                scale.y = _TilingY;
                TransformTile.localScale = scale;
                // Each unit of tiling moves the view 140 units up, in step with the tile's y
                // scale, which always equals the tiling value.
                _casheTransform.localPosition = _oldPos + new Vector3(0f,_TilingY * 140f, 0f);
                Particles.Emit(3);
            } while ( _TilingY <= _maxCellsCount );
        }
    }
}
