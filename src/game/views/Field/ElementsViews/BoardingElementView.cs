/*
 * Drives a boarding pirate on the battle field: a random skin on creation, a jump from the field's
 * jump point onto its cell, and idle, talk and destroy animations. A timer periodically calls a
 * weighted random pick of idle animations, sometimes a spoken line with a label and sound.
 * SetAnimations restarts that timer with a random delay. SetDestroyState plays one of two destroy
 * animations and disposes of the timer. BoardingAnimation also destroys the view of the element
 * this pirate replaces, after the model's creation delay.
 */
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using Assets.game.views.Field.ElementsViews;
using Assets.game.views.Field.ElementControllers;

#pragma warning disable 0618,0612
using Assets.game.stateManager;
#pragma warning restore 0618,0612
using UniLinq;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews{
	internal class BoardingElementView : BuildingElementView
	{
		public UILabel PirateTalkLabel;
	
		/// <summary>
		/// Idle-switch timer. It is replaced in SetAnimations and disposed in SetDestroyState, and
		/// is always removed from Timers before being disposed.
		/// </summary>
		private Timer _timer;

		public override void Init(StateManager stateManager, match3.model.Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView)
		{
			base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
			List<ElementSkinController> skinControllers = _fieldView.GetComponentsInTransform<ElementSkinController>(transform);
			
			foreach (var skinController in skinControllers)//контроллер отвечает за выбор скинов
			{
				skinController.RandomizeSkin();
			}

			// Init starts the idle switching after a fixed 4 s. SetAnimations later swaps this
			// timer for one with a random delay.
			_timer = Timer.Create(4, SetIdleBool, false);//таймер авто-смена анимации(Idle)
			Timers.Add(_timer);
			
			// If the model has an initial animation effect, the default idle is not forced here.
			if (string.IsNullOrEmpty(_model.InitAnimationEffect))
				SetIdleAnimation();//анимация ИДЛА
		}

		protected override void CreateFXDestroy()
		{
		}

		public void BoardingAnimation()//анимация входа
		{
            
            // An existing SplineAnimation is reused, so repeated boarding calls do not stack
            // components.
            var spline = GetComponent<SplineAnimation>() ?? gameObject.AddComponent<SplineAnimation>(); //задаются перемер
			spline.From = transform.localPosition;
            spline.Point = _fieldView.JumpPoint;
            spline.To = TransformIndexToPosition(Model.Cell.Id);
            spline.Duration = Model.CreateDuration;
            // The handler unsubscribes itself when the spline finishes, so each boarding jump
            // fires it once.
            spline.OnAnimated += SplineAnimationOnAnimated;

            _tweenScale.from = Vector3.one;
            _tweenScale.to = Vector3.one * 1.2f;
            _tweenScale.duration = spline.Duration;
            // The curve goes 0→1→0, so the scale grows to 1.2 halfway through the jump and returns
            // to 1 at landing.
            _tweenScale.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1), new Keyframe(1f, 0f));
            _tweenScale.ResetToBeginning();

            if (_animator != null)
            {
                _animator.SetTrigger("jump");
            }
            
            _tweenScale.PlayForward();
            spline.Play();
	        
	        // Fires 0.05 s before the model's creation delay, clamped at zero. For example, 0.3
	        // gives 0.25 and 0.02 gives 0. It then destroys the view of the element this pirate
	        // replaces, looked up in the field's element map.
	        var delay = Mathf.Max(Model.CreateDelay - 0.05f,0);
	        Timers.Add(Timer.Create(delay, () =>
	        {
	            var prevElement = Model.OldElement;
	            var elementView = _fieldView.Elements[prevElement];
	            elementView.DestroyElement();
	        }, true));
		}

		public void SetAnimations()
		{
			if (_timer != null)
			{
				Timers.Remove(_timer);
				_timer.Dispose();
			}

			// The random 1–5 s delay replaces the fixed 4 s set in Init.
			_timer = Timer.Create(Random.Range(1f, 5f), SetIdleBool, false);
			Timers.Add(_timer);
			SetIdleAnimation();
		}
		
		private void SplineAnimationOnAnimated(SplineAnimation sender)
		{
            SetIdleAnimation();
            sender.OnAnimated -= SplineAnimationOnAnimated;
		}

		private void SetIdleBool()//смена анимации ИДЛА
		{
			// The Animator is fetched lazily. Without one, no idle change happens.
			_animator = _animator ?? GetComponent<Animator>();
			if (_animator == null) return;

			
			var dict = new Dictionary<string, int> () {
				{"idle_1", 40},
				{"idle_2", 40},
				{"idle_3", 40},
				{"idle_talk", 20}
			};
			// The weights total 140 and Random.Range with ints excludes the top, giving 0–139.
			// 0–39 picks idle_1, 40–79 idle_2, 80–119 idle_3, and 120–139 talks, so talking has a
			// 20 in 140 chance.
			var total = dict.Sum(item => item.Value);
			
			var index = Random.Range(0, total);
			var cumulative = 0;
			foreach (var item in dict) {
				cumulative += item.Value;
				if (index < cumulative) {
					if (item.Key == "idle_talk")
					{
						ShowTalk();
					}
					else
					{
						_animator.SetTrigger(item.Key);
					}

					break;
				}
			}
		}

		private void SetIdleAnimation()//обычная анимация ИДЛА
		{
			if (_animator != null)
			{
				_animator.SetTrigger("default");
			}
		}

		protected override void SetDestroyState()
		{
			
			if (_animator != null)//уничтожение
			{
				// The int Random.Range(1,3) yields 1 or 2, so the trigger is destroy_1 or
				// destroy_2.
				_animator.SetTrigger("destroy_"+Random.Range(1,3));
			}

			if (_timer != null)
			{
				Timers.Remove(_timer);
				_timer.Dispose();
			}

		}

		/// <summary>
		/// Установка языковой фразы
		/// </summary>
		public void ShowTalk()
		{			
			// Picks one of four phrase keys (suffix 0–3), falling back to an empty string. The
			// sound suffix range 1–4 yields 1–3.
			string str = Localization.Get("ui-conversations-battle_1-0_" + Random.Range(0,4),string.Empty);
			PirateTalkLabel.text = str;
			_animator.SetTrigger("idle_talk");
			if(_stateManager!=null)
			_stateManager.SoundManager.PlayFxSound("pirates_talk_" + Random.Range(1,4), ChannelType.Center, LoopType.None, - 1f, 1f);
		}

        public void ShowTalkInstantly()
        {
            string str = Localization.Get("ui-conversations-battle_1-0_" + Random.Range(0, 4),string.Empty);
			PirateTalkLabel.text = str;
			// Jumps straight to the talk state instead of setting a trigger, so the phrase shows
			// without waiting for an animator transition.
			_animator.Play("Pirate_Idle_Talk");
        }
	}
}
