/*
 * Self-dismissing strip dialog. Init sets its show and hide animations and starts a coroutine that
 * calls Hide after one second, so it needs no input.
 */
using System.Collections;
using Assets.game.Components;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiLevelNeedsShuffleStripDialog : UiDialogController 
	{
		protected override void Init()
		{
			ShowAnimation = "showLevelNeedsShuffleStripDialog";
			HideAnimation = "hideLevelNeedsShuffleStripDialog";
			StartCoroutine(DelayedHide(1f));
		}

		public IEnumerator DelayedHide(float delayTime)
		{
			yield return new WaitForSeconds(delayTime);
			Hide();
		}
	}
}
