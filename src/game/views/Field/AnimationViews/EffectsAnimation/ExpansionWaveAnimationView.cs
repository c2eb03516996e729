/*
 * Pushes the switchable field elements away from a target point and back again, producing a ripple
 * after a delay. Init sets defaults (length 5, duration 0.2, delay 0.7, power 100), a
 * rise-and-fall curve, and the element view's position as the target. Animate runs the wave only
 * after SetTarget has been called. When it runs, it waits, gathers every element whose model
 * allows Switch, and gives each one a ring (Layer) and a destination (Point) by distance. It then
 * moves the elements along the line from their start to Point, weighted by the curve, and finally
 * puts them back at their starting positions.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.modelsView.match3;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.modelsView;
using Assets.game.stateManager;
using UnityEngine;
using Random = System.Random;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    internal class ExpansionWaveAnimationView : ElementAnimationView
    {
        /// <summary>
        /// Set only by SetTarget. Without it, Animate skips the wave and just finishes and stops.
        /// </summary>
        private bool _inited;

        private int _power;
        private int _length;
        private float _delay;
        private float _duration;

        private AnimationCurve _animationCurve; 
        private Vector3 _target;
        private readonly List<ExpansionItem> _expansionItems = new List<ExpansionItem>();

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            SetParams(5, 0.2f, 0.7f, 100);

            // The curve goes 0 to 1 and back to 0 over normalised time, so elements reach Point
            // halfway through and return to their start at the end.
            AnimationCurve curve = new AnimationCurve
            {
                keys = new[] {new Keyframe(0f, 0f), new Keyframe(.5f, 1f), new Keyframe(1f, 0f)}
            };

            SetAnimationCurve(curve);

            if (_elementView != null)
            {
                SetTarget(_elementView.transform.localPosition);
            }
        }

        /// <summary>
        /// Length limits the rings tried to 1 through length-1, so the default 5 gives rings 1 to
        /// 4. Power is the push at ring 1 and is divided by the ring index.
        /// </summary>
        public void SetParams(int length, float duration, float delay, int power = 100)
        {
            _length = length;
            _delay = delay;
            _duration = duration;
            _power = power;
        }

        public void SetTarget(Vector3 target)
        {
            _target = target;
            _inited = true;
        }

        public void SetAnimationCurve(AnimationCurve animationCurve)
        {
            _animationCurve = animationCurve;
        }

        #region Internals

        private void UpdateExpansionLayers()
        {
            FeelExpansionItems();
            SetExpansionLayers();
        }

        private void FeelExpansionItems()
        {
            _expansionItems.Clear();
            foreach (var item in _fieldView.Elements)
            {
                // Only elements whose model allows Switch are moved; every other element keeps its
                // position.
                if (item.Key.CanAction(ActionType.Switch))
                {
                    _expansionItems.Add(new ExpansionItem
                    {
                        View = item.Value,
                        CurrentPosition = item.Value.transform.localPosition,
                        Layer = 0
                    });
                }
            }
        }

        private void SetExpansionLayers()
        {
            foreach (var item in _expansionItems)
            {
                var itemPosition = item.View.transform.localPosition - _target;
                var distance = itemPosition.magnitude;
                var moveDirection = itemPosition.normalized;

                for (int i = 1; i < _length; i++)
                {
                    // Elements within 10 units of the target, such as the source element itself,
                    // never get a ring and stay still.
                    if (distance <= 10f)
                        continue;

                    if (item.Layer == 0 || i < item.Layer)
                    {
                        // Integer division: power 100 at ring 3 gives 33.
                        var addPower = _power/i;

                        // Worked example: at distance 150, ring 1 fails the 141 test but passes
                        // 199, so it gets ring 1 with a third of the push (about 33.3). At
                        // distance 250, both ring 1 tests fail and 281 passes at ring 2, giving
                        // the full push of 50. Anything beyond 198*(length-1)+1 (793 by default)
                        // keeps Layer 0.
                        if (distance < 140*i + 1)
                        {

                            item.Layer = i;
                            // Point is stored as an absolute local position: the offset from the
                            // target plus the push, with the target added back.
                            item.Point = itemPosition + moveDirection*(addPower)
                                         + _target;
                            break;
                        }

                        else if (distance < 198*i + 1)
                        {
                            item.Layer = i;
                            item.Point = itemPosition + moveDirection * (addPower) / 3f
                                         + _target;
                            break;
                        }
                    }
                }
            }
        }

        private void ResetViewPosition()
        {
            foreach (var item in _expansionItems)
            {
                // Only moved items are restored, and views destroyed during the wave are skipped.
                if (item.View != null && item.Layer != 0)
                {
                    item.View.transform.localPosition = item.CurrentPosition;
                }
            }
        }

        #endregion

        protected override IEnumerator Animate()
        {
            if (_inited)
            {
                // Positions are sampled after the delay, so rings reflect where elements stand
                // when the wave actually starts.
                yield return new WaitForSeconds(_delay);

                UpdateExpansionLayers();

                var counter = 0f;
                do
                {
                    // The counter advances before it is used, so the first frame is already past 0
                    // and the loop body runs at least once. ResetViewPosition then sets the exact
                    // start positions whatever the last sample was.
                    counter += Time.deltaTime;

                    foreach (var item in _expansionItems)
                    {
                        if (item.Layer == 0 || item.View == null)
                            continue;

                        item.View.transform.localPosition =
                            LineDraw2D(item.CurrentPosition, item.Point, _animationCurve.Evaluate(counter / _duration));
                    }

                    yield return new WaitForEndOfFrame();
                } while (counter < _duration);

                ResetViewPosition();
            }

            // Finishing and stopping happen whether or not the wave ran.
            OnFinishing();
            Stop();
        }

        public Vector3 LineDraw2D(Vector3 start, Vector3 finish, float time)
        {
            // Unclamped linear interpolation: time 0.25 gives 75% of start plus 25% of finish.
            var u = 1.0f - time;
            var p = (u * start) + (time * finish);

            return p;
        }

        /// <summary>
        /// A class rather than a struct, so Layer and Point written through the foreach variable in
        /// SetExpansionLayers stay on the list entry.
        /// </summary>
        public class ExpansionItem
        {
            public ElementView View;
            public Vector3 CurrentPosition;
            public Vector3 Point;
            public int Layer;
        }
    }
}
