/*
 * Shows and fades a building's health bar and animates a red damage bar. BuildingHpHud keeps its
 * own hp copy. Damage lowers it, updates the bar and text, and plays a scale pulse. It then starts
 * the shared Show and Hide fades, which coordinate through IsShow, _over, _isGettingDamage and
 * _curAlpha, so a fade in one direction stops when the other begins. Fades step alpha by _speed
 * about every 0.01 seconds. Damage raises _speed fivefold until a fade finishes. RedBarController
 * shrinks one sprite's width toward another's after a short delay.
 */
using System;
using System.Collections;
using assets.framework.core.factories;
using Assets.game.match3.model.elements.behaviours.building;
using UnityEngine;

namespace Assets.game.views.Builder.Buildings.HUD
{
    public class BuildingHpHud : MonoBehaviour
    {
        public UIWidget Root;
        public float Speed;
        public float ShowDelay;
        public float HideDelay;
        public float DamageDelay;
        /// <summary>
        /// _damageDelay is the remaining time the bar stays visible after a hit. Zero means no hit
        /// is pending.
        /// </summary>
        float _damageDelay;
        public Assets.game.views.Widgets.UISpriteProgress ProgressBar;
        public UIWidget WidgetToFade;

        public UISprite HpBackSprite;
        public UISprite HpCurrentSprite;
        public UIPanel CurrentSpritePanel;
        public UILabel CurrentHp;

        private BuildingElementBase _building;
        private int _hp;

        private bool _isGettingDamage;
        /// <summary>
        /// _curAlpha records the fade's current alpha, so a Hide that interrupts a Show starts
        /// fading from where the Show stopped.
        /// </summary>
        private float _curAlpha;
        private bool _over;
        public bool IsShow { get; private set; }

        private TweenScale _tween;

        private float _speed;

        public void Init(BuildingElementBase building)
        {
            _building = building;
            _speed = Speed;

            // Each cell of building width beyond the first adds 100 units to the root and progress
            // bar, so a 3-wide building gains 200.
            var deltaLength = 100 * (_building.Width - 1);

            Root.width += deltaLength;

            ProgressBar.Length += deltaLength;

            // Spike traps start from their current hp, and every other building starts full.
            _hp = (_building.BaseElement == "spike_trap") ? _building.Hp :  _building.MaxHp;
            WidgetToFade.alpha = 0;

            SetBarAmount();

            // The scale pulse is configured once and left disabled, and Damage plays it on each
            // new hit sequence.
            _tween = GetComponent<TweenScale>() ?? gameObject.AddComponent<TweenScale>();
            _tween.from = Vector3.one;
            _tween.to = new Vector3(1.35f, 1.15f, 1);
            _tween.duration = 0.225f;
            _tween.delay = ShowDelay;
            _tween.animationCurve = new AnimationCurve(new Keyframe(0.0f, 0, 1.0f, 1.0f),
                                                       new Keyframe(0.3f, 1, 1.2f, 1.2f),
                                                       new Keyframe(1f, 0, 3f, 3f));
            _tween.enabled = false;
        }

        public void SetBarAmount()
        {
            if (CurrentHp != null)
            {
                CurrentHp.text = String.Format("{0} / {1}", _hp, _building.MaxHp);
            }

            // The bar shows the hp fraction, so 30 of 120 hp shows 0.25.
            ProgressBar.Progress = _hp / (float)_building.MaxHp;
        }

        public void SetDamage(int damage)
        {
            // Hp is clamped at zero. A lethal hit only updates the bar and starts no pulse or
            // fade.
            _hp = Mathf.Max(0, _hp - damage);
            SetBarAmount();
            if (_hp != 0)
            {
                // The first hit sets the full DamageDelay. Hits arriving before it runs out add
                // 0.25 seconds each, and the running Damage coroutine absorbs them.
                if (_damageDelay == 0)
                {
                    _damageDelay = DamageDelay;
                }
                else
                {
                    _damageDelay += 0.25f;
                }
                // While damage is shown, fades move five times faster. Show and Hide reset the
                // speed to Speed when they finish.
                _speed = Speed * 5;
                StartCoroutine(Damage());
            }
        }

        public void ActiveHud(bool state)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            _over = state;

            var coroutine = _over ? Show() : Hide();
            StartCoroutine(coroutine);
        }

        public IEnumerator Damage()
        {
            // Only one Damage coroutine runs at a time, and later hits only extend _damageDelay.
            if (_isGettingDamage)
            {
                yield break;
            }
            _isGettingDamage = true;

            StartCoroutine(Show());

            if (!_tween.enabled)
            {
                _tween.ResetToBeginning();
                _tween.PlayForward();
            }

            var counter = 0.0f;
            // This loop re-reads _damageDelay on every pass, so an extension made mid-wait
            // lengthens the current display.
            while (counter < _damageDelay)
            {
                var dt = Time.deltaTime;
                counter += dt;
                yield return new WaitForSeconds(dt);
            }

            _damageDelay = 0;
            _isGettingDamage = false;

            StartCoroutine(Hide());
        }

        public IEnumerator Hide()
        {
            // Hide does nothing while damage is showing or the pointer-over flag is set, so those
            // states keep the bar visible.
            if (_isGettingDamage || _over)
            {
                yield break;
            }
            IsShow = false;

            yield return new WaitForSeconds(HideDelay);

            var alpha = _curAlpha;

            // The fade starts from _curAlpha and stops early if a Show sets IsShow again, leaving
            // _curAlpha at the partial value.
            while (alpha >= 0)
            {
                WidgetToFade.alpha = alpha;
                alpha -= _speed;

                _curAlpha = alpha;
                if (IsShow)
                {
                    yield break;
                }
                yield return new WaitForSeconds(0.01f);
            }
            _curAlpha = 0;
            _speed = Speed;
        }

        public IEnumerator Show()
        {
            // A Show already in progress or finished is not restarted.
            if (IsShow)
            {
                yield break;
            }

            IsShow = true;

            yield return new WaitForSeconds(ShowDelay);

            // A Hide may have cleared IsShow during the delay. In that case the bar does not fade
            // in.
            if (!IsShow)
            {
                yield break;
            }

            var alpha = 0.0f;
            while (alpha <= 1)
            {
                WidgetToFade.alpha = alpha;
                alpha += _speed;

                _curAlpha = alpha;

                if (!IsShow)
                {
                    break;
                }

                yield return new WaitForSeconds(0.01f);
            }
            _curAlpha = 1;
            _speed = Speed;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Once TargetSprite becomes narrower, CurrentSprite follows it down after a 0.4-second pause,
    /// and it snaps up at once when TargetSprite is wider.
    /// </summary>
    internal class RedBarController : MonoBehaviour
    {
        public UISprite CurrentSprite;
        public UISprite TargetSprite;
        bool _isPlay;
        private int _from;
        private int _to;

        private void FixedUpdate()
        {
            if (CurrentSprite == null || TargetSprite == null || CurrentSprite.width == TargetSprite.width)
            {
                return;
            }

            // _from is refreshed from the current width on each fixed update, so each step moves
            // 5% of the remaining gap, truncated. From 100 toward 50 the width becomes 97, and
            // from 51 it becomes 50.
            if (CurrentSprite.width > TargetSprite.width)
            {
                _from = CurrentSprite.width;
                _to = TargetSprite.width;
                if (!_isPlay)
                {
                    StartCoroutine(Animate());
                }
            }
            else
            {
                _isPlay = false;
                StopAllCoroutines();
                CurrentSprite.width = TargetSprite.width;
            }
        }

        private IEnumerator Animate()
        {
            _isPlay = true;
            yield return new WaitForSeconds(0.4f);
            while (CurrentSprite.width != TargetSprite.width)
            {
                CurrentSprite.width = (int)Mathf.Lerp(_from, _to, 0.05f);
                yield return new WaitForSeconds(Time.deltaTime);
            }
            _isPlay = false;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
