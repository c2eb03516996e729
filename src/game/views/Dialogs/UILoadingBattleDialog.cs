/*
 * A loading dialog for battles. It hides the standard dialog background, instantiates the fighting
 * loading bar from Resources and plays it when the dialog is shown. After StopAnimation, it raises
 * OnFinishAnimation once the bar reports finished.
 */
using Assets.game.Components;
using Assets.game.views.Field.AnimationViews;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UILoadingBattleDialog : UiDialogController
	{
		public System.Action OnFinishAnimation;

		public GameObject PlacerProgress;
		private AnimationView _controller;

		protected override void Init()
		{
			base.Init();
			DialogBackground.gameObject.SetActive(false);

			GameObject templateController = Resources.Load ("Prefabs/LoadingBarFighting/LoadingBar_Fighting") as GameObject;
			_controller = NGUITools.AddChild (PlacerProgress, templateController).GetComponent<AnimationView>();
			_controller.Init (StateManager, new System.Collections.Generic.Dictionary<string, object>{ {"specInit", true} });
		}

		protected override void OnShown()
		{
			base.OnShown();
			_controller.Play ();
		}

		public void StopAnimation()
		{
			// Each call adds another handler to OnFinished. The handler is attached before Stop is
			// called.
			_controller.OnFinished += delegate
			{
				if (OnFinishAnimation != null)
					OnFinishAnimation.Invoke();
			};
			_controller.Stop();
		}
	}
}
