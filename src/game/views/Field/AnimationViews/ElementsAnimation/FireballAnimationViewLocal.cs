/*
 * Plays a delayed fireball effect: after Play it waits two seconds, points its ParticleFireball at
 * the world position of TransfTo, then reveals and plays its particle system. Start hides the
 * particles and calls Play straight away, so the sequence runs as soon as the object starts. Both
 * Init overloads run the base setup, leave the view at its parent's origin and keep the particles
 * hidden until Animate turns them on. TweenDown turns and moves the object toward TransfTo with
 * NGUI tweens and calls Play again when the move ends. FinishTweenDamage resets the scale, raises
 * finishing and destroys the view.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.stateManager;
    using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class FireballAnimationViewLocal : ElementAnimationView
    {
        public ParticleSystem Particles;
        public ParticleFireball ParticleFireball;
        public Transform TransfTo;

        /// <summary>
        /// Particles are hidden first so nothing is visible during the two-second wait in Animate.
        /// </summary>
        private void Start()
        {
            Particles.gameObject.SetActive(false);
            this.Play();
        }
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = this._elementView.transform.localPosition;
            // This later assignment decides the result: the view always ends at its parent's
            // origin, whatever the element's position.
            transform.localPosition = Vector3.zero;
            Particles.gameObject.SetActive(false);
        }

        /// <summary>
        /// Packs the field and element views into the parameter dictionary that the base Init
        /// reads.
        /// </summary>
        public void Init(StateManager stateManager, FieldView fieldView, ElementView elementView, int index, int cellId)
        {
            base.Init(stateManager, new Dictionary<string, object>()
            {
                {"field_view", fieldView},
                {"element_view",elementView}
            });
            transform.localPosition = elementView.transform.localPosition;
            transform.localPosition = Vector3.zero;
            Particles.gameObject.SetActive(false);
        }

        protected override IEnumerator Animate()
        {
            // The aim has to be set before the particles start, so DamageAnimation runs before
            // Play.
            yield return new WaitForSeconds(2);
            DamageAnimation();
            Particles.gameObject.SetActive(true);
            Particles.Play();
        }

        public void DamageAnimation()
        {
            // Uses the world position, not the local one, of the target transform.
            ParticleFireball.Aim = TransfTo.position;
        }

        private void TweenDown()
        {
            // Reuses the tween components if present, so repeated calls do not add more
            // components.
            var positionTween = GetComponent<TweenPosition>() ?? gameObject.AddComponent<TweenPosition>();
            var rotationTween = GetComponent<TweenRotation>() ?? gameObject.AddComponent<TweenRotation>();
            var heading = (positionTween.to - TransfTo.localPosition).normalized;
            // Atan2 gives the heading in degrees, for example a heading of (0, -1) gives -90.
            var angle = Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg;

            // Each turn starts from where the last one ended, so successive calls rotate smoothly.
            rotationTween.from = rotationTween.to;
            rotationTween.to = new Vector3(0, 0, angle);
            rotationTween.delay = 0;
            rotationTween.duration = 0.1f;
            rotationTween.ResetToBeginning();

            positionTween.from = positionTween.to;
            positionTween.to = TransfTo.localPosition;
            // The curve dips to -0.1 at 80% of the time before reaching 1, so the object pulls
            // back slightly and then snaps onto the target.
            positionTween.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0),
                new Keyframe(0.8f, -.1f, 2, 2),
                new Keyframe(1, 1, 2, 0));
            positionTween.delay = 0;
            positionTween.duration = 0.5f;
            positionTween.ResetToBeginning();
            // The true flag registers Play as a one-shot callback, so it fires once for this move.
            positionTween.AddOnFinished(Play, true);
            positionTween.PlayForward();
            rotationTween.PlayForward();
        }

        private void FinishTweenDamage()
        {
            // Restores normal scale before finishing is raised and the view is destroyed.
            transform.localScale = Vector3.one;
            OnFinishing();
            DoDestroy();
        }
    }
}
