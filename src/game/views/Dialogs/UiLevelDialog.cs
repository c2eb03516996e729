/*
 * Pre-level dialog describing the battle passed in Param["battle"]. Init sets the animations, the
 * title and the localized description. LoadContent waits a frame, then adds a task view for every
 * task except those with ViewId "score", whose value fills the target score label. Both buttons
 * just hide the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.models.tasks;
using Assets.game.stateManager.display;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiLevelDialog : UiDialogController
	{
		public UILabel TargetScoreLabel;
		public UILabel DescriptionLabel;
		public UILabel TitleLabel;
		public GameObject TasksRoot;
		public GameObject TaskPrefab;

		private BattleView _battle;

		protected override void Init()
		{
			_battle = (BattleView) Param["battle"];
			ShowAnimation = "showLevelDialog";
			HideAnimation = "hideLevelDialog";

			TitleLabel.text = string.Format("{0} {1}", Localization.Get("ui-level"), _battle.Title);
			DescriptionLabel.text = Localization.Get(_battle.Description);
		}

		protected override IEnumerator LoadContent()
		{
			// Content is built after a frame has ended rather than inside Init.
			yield return new WaitForEndOfFrame();

			// Stays 0 when the battle has no score task; with several, the last one enumerated
			// wins.
			int targetScore = 0;
			foreach (KeyValuePair<string, Task> keyValue in _battle.Tasks) {
				Task task = keyValue.Value;

				if (task.ViewId == "score")
				{
					targetScore = task.Value;
				}
				else
				{
					GameObject go = NGUITools.AddChild(TasksRoot, TaskPrefab);
					UiTaskView controller = go.GetComponent<UiTaskView>();
					controller.Init(StateManager, task);

				}
			}

			TargetScoreLabel.text = string.Format("{0}: {1}", Localization.Get("ui-target-score"), targetScore);

			yield return new WaitForEndOfFrame();
		}


		public void OnCloseClicked()
		{
			Hide();
		}

		public void OnContinueClicked()
		{
			Hide();
		}
	}
}
