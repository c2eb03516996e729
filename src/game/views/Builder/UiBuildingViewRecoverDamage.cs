/*
 * Records each child renderer's starting sort order and each sprite's starting alpha in Init, then
 * initialises the child particle layers and starts the particle animation. Sort later rebuilds
 * sort orders from those recorded values, and FadeOut scales the recorded alphas down to zero.
 * Both depend on the dictionaries that Init fills, so Init must run first. FadeOut stops the
 * particles once less than 2.5 seconds remain, then destroys the whole object when the time runs
 * out.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiBuildingViewRecoverDamage : MonoBehaviour
    {
        private StateManager        _stateManager;
        /// <summary>
        /// Base sort order of every child renderer, including inactive ones, captured at Init so
        /// that repeated Sort calls do not accumulate offsets.
        /// </summary>
        private Dictionary<Renderer, int> _damageSprites = new Dictionary<Renderer, int>();
        /// <summary>
        /// Starting alpha of each SpriteRenderer only; FadeOut multiplies these values rather than
        /// the current colour.
        /// </summary>
        private Dictionary<Renderer, float> _alphaSprites = new Dictionary<Renderer, float>();
        private ParticleAnimationView _animationView;
        private List<ParticleSystemLayer> _particleSystemLayers = new List<ParticleSystemLayer>();

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            _animationView = GetComponent<ParticleAnimationView>();
            Renderer[] damagedSprites = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer damagedSprite in damagedSprites)
            {
                _damageSprites[damagedSprite] = damagedSprite.sortingOrder;

                if (damagedSprite is SpriteRenderer)
                {
                    _alphaSprites[damagedSprite] = (damagedSprite as SpriteRenderer).color.a;
                }
            }


            // Layers are gathered including inactive children, and each is initialised before the
            // first particle play.
            _particleSystemLayers = new List<ParticleSystemLayer>(GetComponentsInChildren<ParticleSystemLayer>(true));

            foreach (var layer in _particleSystemLayers)
            {
                layer.Init();
            }

            StartParticlesAnimation();
        }

        public void Sort(int row, bool isBuilder = false, int lMask = -1)
        {
            // Example: base order 5, row 3, not a builder gives 5 + 600 + 2550 = 3155; as a
            // builder it gives 605.
            var builderOffset = isBuilder ? 0 : 2550;

            foreach (var damageSprite in _damageSprites)
            {
                damageSprite.Key.sortingOrder = damageSprite.Value + row * 200 + builderOffset;

                // The default of -1 leaves each renderer's layer untouched.
                if (lMask != -1)
                {
                    damageSprite.Key.gameObject.layer = lMask;
                }
            }
        }

        public void StartParticlesAnimation()
        {
            if (_animationView != null)
            {
                // The coroutine runs on the animation view, so its lifetime follows that component
                // rather than this one.
                _animationView.StartCoroutine(PlayParticlesAnimation());
            }
        }

        private IEnumerator PlayParticlesAnimation()
        {
            if (_animationView != null)
            {
                var param = new Dictionary<string, object> {{"not_reset_position", true}};
                _animationView.Init(_stateManager, param);
                // Play is delayed to the end of the frame so that it runs after Init on the same
                // view.
                yield return new WaitForEndOfFrame();
                _animationView.Play();
            }
        }

        public void StopParticlesAnimation()
        {
            if (_animationView != null)
            {
                _animationView.Particles.Stop(true);
            }
        }

        public void FadeOut(float time)
        {
            StartCoroutine(FadeOutCoroutine(time));
        }

        private IEnumerator FadeOutCoroutine(float time)
        {
            bool particlesDisabled = false;
            var currentTime = time;
            while (currentTime > 0)
            {
                // Stops emission only once; if time starts at 2.5 or below, this happens on the
                // first frame.
                if (!particlesDisabled && currentTime < 2.5f)
                {
                    StopParticlesAnimation();
                    particlesDisabled = true;
                }

                // Example: time 4 with 2 left gives a factor of 0.5, so a recorded alpha of 0.8
                // becomes 0.4; a time of zero skips the loop and destroys at once.
                var currAlpha = currentTime/time;
                foreach (var damSprite in _damageSprites)
                {
                    if (damSprite.Key is SpriteRenderer)
                    {
                        var sprite = damSprite.Key as SpriteRenderer;
                        var currColor = sprite.color;
                        currColor.a = _alphaSprites[damSprite.Key]* currAlpha;
                        sprite.color = currColor;
                    }
                }

                currentTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            Destroy(gameObject);
        }
    }
}
