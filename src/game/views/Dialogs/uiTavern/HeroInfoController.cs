/*
 * Toggles the hero info panel with show and hide animations. IsShow records the requested state.
 * Hide plays the hide animation when it can, and deactivates the object directly only when it is
 * inactive in the hierarchy or immediate is true.
 */
using UnityEngine;


namespace Assets.game.views.Dialogs.uiTavern
{
	class HeroInfoController : MonoBehaviour
	{
		public GameObject Root;
		public UILabel NameLabel;
		public UILabel LeveLabel;
		public UILabel InfoText;
		public Animation InfoAnimation;
		public UIDragCamera DragCamera;
		public bool IsShow { get; private set; }

		public void Show()
		{
			IsShow = true;
			gameObject.SetActive(true);
			// SetActive(true) may still leave the object inactive in the hierarchy if a parent is
			// inactive. In that case, no animation is played.
			if (gameObject.activeInHierarchy)
			{
				InfoAnimation.Stop();
				InfoAnimation.Play("HeroInfoShow");
			}
		}

		public void Hide(bool immediate = false)
		{
			IsShow = false;
			if (gameObject.activeInHierarchy && !immediate)
			{
				InfoAnimation.Stop();
				InfoAnimation.Play("HeroInfoHide");
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public void ChangeState(bool immediate = false)
		{
			if (IsShow)
			{
				Hide(immediate);
			}
			else
			{
				Show();
			}
		}
	}
}
