/*
 * A fullscreen tutorial overlay that ignores clicks for its first four seconds, counted down in
 * Update by frame time. After that, one click fires the Animator's Disappear trigger. When
 * Disappeared is then called, it runs OnCloseAction and destroys the overlay.
 */
using UnityEngine;

namespace Assets.game.views.Widgets
{
	public class UiTutorialFullscreenHelper : MonoBehaviour
	{
		public BoxCollider ScreenCollider;

		public System.Action OnCloseAction;

		private bool _isClosing;

		private float _lifeTime = 4.0f;

		private void Start()
		{
			UIEventListener.Get(ScreenCollider.gameObject).onClickCustom += OnCloseClicked;
			ScreenCollider.gameObject.SetActive(false);
			ScreenCollider.gameObject.SetActive(true);
		}

		private void OnCloseClicked(GameObject go)
		{
			// Clicks before the countdown reaches zero, or after closing has begun, do nothing, so
			// the trigger fires only once.
			if (_lifeTime > 0 || _isClosing)
				return;

			_isClosing = true;
			GetComponent<Animator>().SetTrigger("Disappear");
		}

		public void Disappeared()
		{
			if (OnCloseAction != null)
				OnCloseAction();

			Destroy(gameObject);
		}

		private void Update()
		{
			if (_lifeTime > 0)
				_lifeTime -= Time.deltaTime;
		}
	}
}
