/*
 * Animates one board element during a reshuffle. Init moves the element under ElementPlace at the
 * same spot and prepares a scale tween from 1 to 0.2, or from 0.2 to 1 when inverted. Play waits
 * Delay through a Timer, then a coroutine spins CenterPoint and ElementPlace in opposite
 * directions while sliding ElementPlace inward from ElemetGamePosition, or outward when inverted,
 * and raises OnAnimated at the end. DeleyedDestroy waits until the element has been taken out
 * before destroying the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ReshuffleItemView : MonoBehaviour
    {
        public Transform CenterPoint;
        public Transform ElementPlace;
        public Transform Element;

        public Vector3 ElemetGamePosition;

        public float Delay;
        public float Duration;
        public float AngleSpeed;

        private Timer _delayTimer;
        TweenScale _stwin;

        bool _inversion;

        public delegate void AnimationEnd(ReshuffleItemView sender);
        public event AnimationEnd OnAnimated;

        public void Init(Transform element, bool inversion = false)
        {
            Element = element;
            _inversion = inversion;
            // Order matters: the holder is placed first, so the element keeps its world position
            // when reparented and zeroed.
            ElementPlace.position = Element.position;
            Element.parent = ElementPlace;
            Element.localPosition = Vector3.zero;

            _stwin = ElementPlace.GetComponent<TweenScale>();
            if (_stwin == null)
            {
                _stwin = ElementPlace.gameObject.AddComponent<TweenScale>();
            }
            _stwin.enabled = false;
            _stwin.ignoreTimeScale = false;
            _stwin.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1f, 1f, 3, 3));
            // Inversion swaps the ends, so the element grows back from 0.2 instead of shrinking to
            // it.
            _stwin.from = !_inversion ? Vector3.one : Vector3.one /5;
            _stwin.to = !_inversion ? Vector3.one/5 : Vector3.one;
            _stwin.ResetToBeginning();
        }

        public void Play()
        {
            if (Element == null)
            {
                return;
            }
            // The timer reference is kept so OnDestroy can dispose of it if the object dies during
            // the delay.
            _delayTimer = Timer.Create(Delay, () =>
            {
                StartCoroutine(Animation());
            }, true);
        }

        private IEnumerator Animation()
        {
            // A Duration of zero or less ends at once without raising OnAnimated.
            if (Duration <= 0)
                yield break;
            _stwin.duration = Duration;
            _stwin.PlayForward();
            var counter = 0f;
            do
            {
                // The counter advances a fixed 0.015 per step whatever the real wait was; for
                // example, a Duration of 0.6 gives about 40 steps.
                counter += 0.015f;
                CenterPoint.Rotate(new Vector3(0, 0, 1), AngleSpeed);
                // Re-pinned to the origin every step, so only its rotation changes.
                CenterPoint.localPosition = Vector3.zero;
                ElementPlace.Rotate(new Vector3(0, 0, 1), -AngleSpeed);
                // counter / Duration is the progress; for example, 0.3 of 0.6 puts ElementPlace
                // halfway between ElemetGamePosition and zero.
                ElementPlace.localPosition = !_inversion ? Vector3.Lerp(ElemetGamePosition, Vector3.zero, counter / Duration) : Vector3.Lerp(Vector3.zero, ElemetGamePosition, counter / Duration);
                yield return new WaitForSeconds(0.015f);
                // Non-inverted runs end when less than 0.03, two steps, remains, so they stop just
                // short of the centre; inverted runs continue until the counter reaches Duration.
                if (!_inversion && Duration - counter < 0.03f)
                {
                    break;
                }
            } while (counter < Duration);

            if (OnAnimated != null)
            {
                OnAnimated(this);
            }
        }

        private IEnumerator DeleyedDestroyCorutine()
        {
            // Polled at each fixed update until every child, including the element, has been moved
            // out of ElementPlace.
            while (ElementPlace.childCount > 0)
            {
                yield return new WaitForFixedUpdate();
            }
            Destroy(gameObject);
        }

        public void DeleyedDestroy()
        {
            StartCoroutine(DeleyedDestroyCorutine());
        }

        private void OnDestroy()
        {
            if (_delayTimer != null)
            {
                _delayTimer.Dispose();
            }
            _delayTimer = null;
            StopAllCoroutines();
        }
    }
}
