/*
 * Moves a ship in a straight line from x=1300 to x=-1300 over its lifetime and destroys it when
 * that time runs out. Init randomly makes it a friend with a white sail or a non-friend with a
 * black sail. A non-friend stops once, partway along, to play an observation animation for a
 * random time. Clicks and the observation share _isClicked, which blocks new click animations
 * until FinishShipAnimation or ObservingOutAnimFinished clears it.
 */
using System.Collections;
using Assets.game.Components;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Widgets
{
	public class FriendTotemsShip : MonoBehaviour
	{
		private const float HalfDistance = 1300f;
		private const float HeightOffset = -20f;
		public SpriteRenderer SailSpriteRenderer;
		public Sprite BlackSail;
		public Sprite WhiteSail;

		private float _speed;
		private Vector3 _startPathPoint;
		private Vector3 _endPathPoint;
		private Vector3 _currentPosition;
		private Vector3 _direction;
		private float _constantLifetime = 1;
		private float _lifetime = 1;
		private StateManager _stateManager;
		private bool _isClicked;

		private float _observationTime = 1;
		private float _observationStartPoint = 0.5f;
		private bool _isObserving;
		private bool _isObserved;
		private bool _isFriend;

		public void Init(StateManager stateManager, float lifetime)
		{
			_stateManager = stateManager;
			_lifetime = lifetime;
			_constantLifetime = _lifetime;
			_observationTime = Random.Range(7f, 9f);
			// About half the ships use a point of 0.6–0.7, the rest 0.3–0.4; it is compared with
			// the remaining fraction of the lifetime.
			_observationStartPoint = Random.Range(0, 100) <= 50 ? Random.Range(0.6f, 0.7f) : Random.Range(0.3f, 0.4f);
			// Speed covers the full 2600-unit path in the lifetime: a 20 s lifetime gives 130
			// units per second.
			_speed = 2 * HalfDistance / _lifetime;
			_startPathPoint = new Vector3(HalfDistance, HeightOffset, 0f);
			_endPathPoint = new Vector3(-HalfDistance, HeightOffset, 0f);
			_currentPosition = _startPathPoint;
			_direction = _endPathPoint - _startPathPoint;
			_direction.Normalize();

			// Range(0, 100) yields 0–99, so values 51–99 (49 out of 100) make a friend.
			_isFriend = Random.Range(0, 100) > 50;
			SailSpriteRenderer.sprite = !_isFriend ? BlackSail : WhiteSail;
		}

		public void OnClick()
		{
			StartShipAnimation();
		}

		private void StartShipAnimation()
		{
			if (_isClicked)
				return;
			_isClicked = true;
			var animator = gameObject.GetComponent<Animator>();
			animator.ResetTrigger("Default");
			animator.ResetTrigger("Click");
			animator.SetTrigger("Click");
		}

		public void FinishShipAnimation()
		{
			// During observation the click flag stays set; only ObservingOutAnimFinished clears it
			// then.
			if (_isObserving)
				return;
			_isClicked = false;
		}

		public void PlayShipSoundClick()
		{
			_stateManager.SoundManager.PlayFxSound("boat_click", ChannelType.Center, LoopType.None, 0.5f);
		}

		public void SetBlackSail()
		{
			SailSpriteRenderer.sprite = BlackSail;
		}

		private void Update()
		{
			if (_lifetime > 0)
			{
				// Movement and the lifetime countdown freeze while observing, so the pause adds to
				// the ship's total time on screen.
				if (_isObserving)
					return;
				// Example: a lifetime of 20 with a point of 0.65 triggers the pause once less than
				// 13 s remain, after 7 s of travel. _isObserved limits it to a single pause.
				if (!_isFriend && _lifetime < _constantLifetime * _observationStartPoint && !_isObserved)
				{
					_isObserved = true;
					_isObserving = true;
					_isClicked = true;
					var animator = gameObject.GetComponent<Animator>();
					animator.ResetTrigger("Default");
					animator.ResetTrigger("Click");
					animator.SetTrigger("Observing_In");
					ObservingInAnimStarted();
					return;
				}
				_currentPosition += _speed * Time.deltaTime * _direction;
				transform.localPosition = _currentPosition;
				_lifetime -= Time.deltaTime;
			}
			else
			{
				Destroy(gameObject);
			}
		}

		public void ObservingInAnimStarted()
		{
			StartCoroutine(StartObservation());
		}

		private IEnumerator StartObservation()
		{
			var animator = gameObject.GetComponent<Animator>();
			// Waits two seconds less than the observation time, so 7–9 s gives 5–7 s before
			// Observing_Out.
			yield return new WaitForSeconds(_observationTime - 2);
			animator.ResetTrigger("Observing_In");
			animator.SetTrigger("Observing_Out");
		}

		public void ObservingOutAnimFinished()
		{
			_isClicked = false;
			_isObserving = false;
		}

		private void OnDestroy()
		{
			_stateManager = null;
			// Stops the pending observation coroutine along with any others.
			StopAllCoroutines();
		}
	}
}
