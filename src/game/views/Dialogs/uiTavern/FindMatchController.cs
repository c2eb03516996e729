/*
 * Shows the "searching for a match" panel for a tavern hero. Init hides the tavern close button,
 * starts the hero's find-match animation and the tavern scroll, and turns off the hero's selection
 * light. It then starts an endless coroutine that animates a dotted label. DoDestroy guards
 * against a second destroy, and OnDestroy stops the coroutine.
 */
using Assets.framework.models.heroes;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern
{
	public class FindMatchController : MonoBehaviour
	{
		public GameObject Root;
		public UILabel FindLabel;
		public UILabel InfoLabel;

		private bool _destoyed;
		private UiTavernController _uiTavernController;
		private UiHeroController _heroController;
		public Hero CurrentHero { get; private set; }

		public void Init(UiTavernController uiTavernController, Hero hero, string friendId)
		{
			CurrentHero = hero;
			_uiTavernController = uiTavernController;
			_heroController = _uiTavernController.GetHeroController(CurrentHero);
			
			InfoLabel.text = Localization.Get("ui-tavern_hero-ready", string.Empty);

			FindLabel.text = Localization.Get("ui-tavern_searching", string.Empty);
			FindLabel.enabled = false;
			uiTavernController.CloseButtonPlacer.SetActive(false);
			_heroController.HeroViewController.FindMatchAnimation();
			_uiTavernController.StartScrollTavern();
			_heroController.EnabledSelectedLight(false);
			FindLabel.enabled = true;

			StartCoroutine(TextAnimation());
			OnChangeOrientation();
		}

		/// <summary>
		/// Loops forever, redrawing every 0.3 s. counter runs 0, 1, 2, 3 and then resets to 0, so
		/// the label shows 0 to 3 trailing dots. It ends only when StopAllCoroutines runs in
		/// OnDestroy.
		/// </summary>
		private System.Collections.IEnumerator TextAnimation()
		{
			var text = Localization.Get("ui-tavern_searching", string.Empty);
			InfoLabel.text = Localization.Get("ui-tavern_hero-searching", string.Empty);
			var counter = 0;

			while (true)
			{
				FindLabel.text = text;
				for (var i = 0; i < counter; i++)
				{
					FindLabel.text += ".";
				}

				if (counter > 2)
				{
					counter = 0;
				}
				else
				{
					counter++;
				}

				yield return new WaitForSeconds(0.3f);
			}
		}

		public void OnChangeOrientation()
		{
			// The panel is shifted right in horizontal layout and up in vertical layout.
			Root.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(200, 0) : new Vector3(0, 150);
		}

		public void DoDestroy()
		{
			// The flag makes repeated calls return without calling Destroy again.
			if (_destoyed)
			{
				return;
			}
			_destoyed = true;
			Destroy(gameObject);
		}

		private void OnDestroy()
		{
			StopAllCoroutines();
		}
	}
}
