/*
 * Sends heal particles from a source element to a target element and applies the heal when the
 * particles arrive. The explicit Init takes the target model and healdata, which holds the cell id
 * and the heal points, and staggers renderer sorting by index. Animate waits 0.2 s per index,
 * stops if the target has left the field, and otherwise aims the particles and hands StartHeal to
 * ParticleHeal as its finish callback. It then plays the particles until they die out and stops.
 * StartHeal shows a green heal number and, for a building view, reduces its damage and spawns an
 * "fx_element_heal" effect on it.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.AssetLib;
    using Assets.game.match3.model.elements;
    using Assets.game.stateManager;
    using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
    using Assets.game.views.Field.ElementsViews;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class HealAnimationView : ElementAnimationView
    {
        private int _index;
        private int _cellId;
        private int _healPoints;
        public ParticleSystem Particles;
        public ParticleHeal ParticleHeal;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = this._elementView.transform.localPosition;
            Particles.gameObject.SetActive(true);
            // On this path the cell comes from the model's animation target, and index 0 means no
            // stagger.
            _cellId = _model.AnimationTarget.TargetCell.Id;
            _index = 0;
        }

        public void Init(StateManager stateManager, FieldView fieldView, ElementView elementView, int index, ElementBase healElement, int[] healdata)
        {
            base.Init(stateManager, new Dictionary<string, object>()
            {
                {"field_view", fieldView},
                {"element_view",elementView}
            });
            transform.localPosition = elementView.transform.localPosition;
            Particles.gameObject.SetActive(false);
            // healdata must hold at least two entries: the cell id at 0 and the heal points at 1.
            _cellId = healdata[0];
            _index = index;
            // _model is replaced by the heal target after base.Init, so the membership check, the
            // aim offset and StartHeal all refer to the healed element.
            _model = healElement;
            _healPoints = healdata[1];
            var renderers = GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                // For example, index 2 adds 2000, so later copies draw above earlier ones.
                renderer.sortingOrder += index * 1000;
            }
        }

        protected override IEnumerator Animate()
        {
            if (_index != 0)
            {
                // For example, index 2 waits 0.4 s.
                yield return new WaitForSeconds(0.2f * _index);
            }
            if (!_fieldView.Elements.ContainsKey(_model))
            {
                // No direct destroy here; OnStopped does it.
                Stop();
                yield break;
            }

            DamageAnimation();
            Particles.gameObject.SetActive(true);
            Particles.Play();
            while (Particles.IsAlive(true) || Particles.isPlaying)
            {
                yield return new WaitForFixedUpdate();
            }
            Stop();
        }

        private void StartHeal()
        {
            // The particles can finish after the target is removed or the element map is gone; in
            // that case nothing is shown.
            if (_fieldView.Elements == null || !_fieldView.Elements.ContainsKey(_model))
            {
                return;
            }

            var element = _fieldView.Elements[_model] as BuildingElementView;
            // The number is shown for any target still on the field, even if it is not a building;
            // the colour array is pure green.
            _fieldView.ShowDamage(_cellId, _healPoints, 0, new[] { 0, 255, 0 }, _model.Center);
            if (element == null)
            {
                return;
            }
            // Negative damage heals the building.
            element.SetDamage(-_healPoints);
            var contentView = _stateManager.Views.ContentsView["fx_element_heal"];
            // The callback does nothing; the returned object is used right away as the prefab.
            Object go = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate (Object obj)
            {
            });
            var prefabAnimation = go as GameObject;
            // The effect is parented to the field's element root and initialised with the building
            // view.
            var v = NGUITools.AddChild(_fieldView.ElementsRoot, prefabAnimation).GetComponent<AnimationView>();
            v.Init(_stateManager, new Dictionary<string, object>
            {
                {
                    "field_view", _fieldView
                },
                {
                    "element_view", element
                }
            });
            v.Play();
        }

        public void DamageAnimation()
        {
            var vector = new Vector3(140 * _model.Center[0], 140 * _model.Center[1]);
            ParticleHeal.Aim = _fieldView[_cellId].transform.TransformPoint(vector);
            // StartHeal runs when the particles report they have finished, so the heal lands on
            // arrival, not at launch; the assignment replaces any earlier callback.
            ParticleHeal.OnFinished = StartHeal;
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
