/*
 * Flies a star along a spline from off-screen left to a random point, then swaps it for a score
 * label and a particle burst, plays an optional sound, and adds the score to the field. SetParams
 * supplies the score and sound before play. The swap happens in the handler that Init attaches to
 * the spline's OnAnimated event. Animate reveals the star shortly after the spline starts and
 * stops after 3.3 seconds in total, and OnStopped then destroys the view.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.game.modelsView.match3;
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{

	class StarDropsAnimationView : AnimationView
	{
	    public ParticleSystem Particles;
	    public SplineAnimation SplineAnim;
        public GameObject Star;
        public GameObject Score;

        private int _score;
        private FieldView _fieldView;
        private string _soundName;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _fieldView = GetParam<FieldView>("field_view");
            transform.localPosition = Vector3.zero;

            Particles.gameObject.SetActive(false);
            Score.gameObject.SetActive(false);

            SplineAnim.From = new Vector2(-800f, 0f);
            SplineAnim.Point = new Vector2(-450f, 650f);
            // The integer Range excludes its upper bound, so the end x falls in -130..469 and the
            // end y in 0..549.
            SplineAnim.To = new Vector2(170 + Random.Range(-300, 300), 200 + Random.Range(-200, 350));
            SplineAnim.OnAnimated += OnSplineAnimAnimated;
            SplineAnim.Duration = 0.5f;
            
        }

        private void OnSplineAnimAnimated(SplineAnimation sender)
        {
            Star.gameObject.SetActive(false);
            Score.gameObject.SetActive(true);

            Particles.gameObject.SetActive(true);
            Particles.Play(true);

            if(!string.IsNullOrEmpty(_soundName))
                _stateManager.SoundManager.PlayFxSound(_soundName, ChannelType.Center);

            // Scoring happens only when ScoreChanged has a listener; otherwise both the event and
            // Model.AddScore are skipped.
            if (_fieldView != null && _fieldView.ScoreChanged != null)
            {
                _fieldView.ScoreChanged(new ScoreRecord() {Points = _score});
                _fieldView.Model.AddScore(_score);
            }
        }

        protected override IEnumerator Animate()
        {
            SplineAnim.Play();
            // The star becomes visible 0.1 s after the spline starts. The following 3.2 s gives
            // the burst and label time to show before the view is stopped and destroyed.
            yield return new WaitForSeconds(0.1f);
            Star.gameObject.SetActive(true);
            yield return new WaitForSeconds(3.2f);
            
            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }

        public void SetParams(int score, string sound)
        {
            _score = score;
            _soundName = sound;

            // The label text is set now, even though the Score object stays hidden until the
            // spline handler shows it.
            Score.GetComponent<UILabel>().text = score.ToString();
        }
	}
}
