/*
 * Shows the end-of-replay dialog for the PVP opponent passed in as "opponent": a resume button
 * that returns to the main screen, a victory or defeat title, then a coroutine that reveals reward
 * entries one by one in a grid and finally plays star animations. Init must run first, since the
 * coroutine reads the _opponent and _isWin values it sets.
 */
using Assets.framework.models.incoming.pvp;
using Assets.game.ga;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.views.Builder.Buildings;
using UnityEngine;

namespace Assets.game.Components
{
	internal class UiReplayEnd : UiDialogController
	{
		public UIGrid GridReward;
		public GameObject HomeButtonPlacer;
		public Animator[] StarsAnimator;

		IncomingPvpItem _opponent;
		bool _buttonLock;
		bool _isWin;

		protected override void Init()
		{
			base.Init();

			// _opponent is read unconditionally afterwards, so "opponent" must be supplied.
			if (Param.ContainsKey("opponent"))
				_opponent = ((IncomingPvpItem)Param["opponent"]);

			var buttonPlacerComponent = HomeButtonPlacer.GetComponent<Assets.game.views.Buttons.ButtonPlacer>();
			GameObject buttonGo = StateManager.Display.AddChild(HomeButtonPlacer, "button_" + buttonPlacerComponent.ButtonSize + "_" + buttonPlacerComponent.ButtonType);

			var buttonText = buttonGo.GetComponent<Assets.game.views.Buttons.UiButtonTextController>();
			buttonText.Init(StateManager, buttonPlacerComponent);
			buttonText.TextLabel.text = Localization.Get("ui-resume");
			// Clicks go through OnOkClicked, which locks after the first press.
			UIEventListener.Get(buttonGo).onClickCustom += OnOkClicked;

			// _isWin picks the title here and the sign and colour of the rating entry in
			// InitRewards.
			_isWin = _opponent.Replay.Stars == 0;

			DialogBackground.TitleLabel.text = Localization.Get(!_isWin ? "ui-defeat" : "ui-victory");

			StartCoroutine(InitRewards());
		}

		System.Collections.IEnumerator InitRewards()
		{
			// counter counts grid entries: one for the rating entry, which is always shown, plus
			// one each for non-zero food and gold.
			int counter = 1;
			
			if(_opponent.Food != 0)
				counter++;

			if (_opponent.Gold != 0)
				counter++;

			int gridCellWidth = (int)GridReward.cellWidth;
			// firstPos centres the row on zero: with cell width 100 and three entries, firstPos =
			// -((300 - 100) / 2) = -100, so the entries land at -100, 0 and 100. Integer division
			// drops half a pixel for odd widths.
			float firstPos = -((gridCellWidth * counter - gridCellWidth) / 2);

			// Each WaitForSeconds staggers the appearance of the next entry.
			yield return new WaitForSeconds(0.7f);


			//add pvpPoints reward
            Assets.game.modelsView.resources.ResourceView rewardRaitingView = StateManager.Views.StaticResourcesView["pvp"];
            GameObject goRating = StateManager.Display.AddChild(GridReward.gameObject, "UiPvpAwardView");

			goRating.gameObject.transform.localPosition = new Vector3(firstPos, goRating.transform.localPosition.y, goRating.transform.localPosition.z);

            UiPvpAwardView rewardRaitingViewIcon = goRating.GetComponent<UiPvpAwardView>();

            string pvpPointsPrefix;

            // A win shows the rating change with "+" in green; a loss shows it with "-" in red.
            if (_isWin)
            {
                pvpPointsPrefix = "+";
                rewardRaitingViewIcon.AmountLabel.gradientTop = new Color32(119, 212, 26, 255);
                rewardRaitingViewIcon.AmountLabel.gradientBottom = new Color32(80, 170, 5, 255);
            }
            else
            {
                pvpPointsPrefix = "-";
                rewardRaitingViewIcon.AmountLabel.gradientTop = new Color32(200, 50, 50, 255);
                rewardRaitingViewIcon.AmountLabel.gradientBottom = new Color32(200, 50, 0, 255);
            }

            rewardRaitingViewIcon.AmountLabel.applyGradient = true;
            rewardRaitingViewIcon.AmountLabel.color = Color.white;

			// A zero change shows a bare "0" without a sign.
			if (_opponent.PvpPoints == 0)
				pvpPointsPrefix = string.Empty;

            // The width is the cell width less 10, leaving a gap between neighbouring entries.
            rewardRaitingViewIcon.Init(StateManager, rewardRaitingView.IconLarge, pvpPointsPrefix + _opponent.PvpPoints, gridCellWidth - 10);

			yield return new WaitForSeconds(0.7f);

			// counter restarts so food and gold sit one and two cells after the rating entry; gold
			// takes the food slot when food is zero.
			counter = 0;
			
			if (_opponent.Food != 0)
			{
				counter++;
                Assets.game.modelsView.resources.ResourceView resourceView = StateManager.Views.LimitedResourcesView["food"];
				GameObject go = StateManager.Display.AddChild(GridReward.gameObject, "UiPvpAwardView");
				
				go.transform.localPosition = new Vector3(firstPos + gridCellWidth * (counter), go.transform.localPosition.y, go.transform.localPosition.z);
				
				UiPvpAwardView resourceViewIcon = go.GetComponent<UiPvpAwardView>();
                // Food and gold are shown as losses, in red with a "-" prefix.
                resourceViewIcon.AmountLabel.gradientTop = new Color32(200, 50, 50, 255);
                resourceViewIcon.AmountLabel.gradientBottom = new Color32(200, 50, 0, 255);
                resourceViewIcon.AmountLabel.applyGradient = true;
                resourceViewIcon.AmountLabel.color = Color.white;

                string foodPrefix = string.Empty;

                if(_opponent.Food != 0)
                    foodPrefix = "-";

                resourceViewIcon.Init(StateManager, resourceView.IconLarge, foodPrefix + _opponent.Food, gridCellWidth - 10);
			}
			
			yield return new WaitForSeconds(0.7f);
			if (_opponent.Gold != 0)
			{
				counter++;
                Assets.game.modelsView.resources.ResourceView resourceView = StateManager.Views.LimitedResourcesView["gold"];
				GameObject go = StateManager.Display.AddChild(GridReward.gameObject, "UiPvpAwardView");
				
				go.transform.localPosition = new Vector3(firstPos + gridCellWidth * (counter), go.transform.localPosition.y, go.transform.localPosition.z);
				
				UiPvpAwardView resourceViewIcon = go.GetComponent<UiPvpAwardView>();
                resourceViewIcon.AmountLabel.gradientTop = new Color32(200, 50, 50, 255);
                resourceViewIcon.AmountLabel.gradientBottom = new Color32(200, 50, 0, 255);
                resourceViewIcon.AmountLabel.applyGradient = true;
                resourceViewIcon.AmountLabel.color = Color.white;

				string goldPrefix = string.Empty;

				if (_opponent.Gold != 0)
					goldPrefix = "-";

                resourceViewIcon.Init(StateManager, resourceView.IconLarge, goldPrefix + _opponent.Gold, gridCellWidth - 10);
			}

			yield return new WaitForSeconds(1.0f);

			// Stars appear one every 0.25 s; StarsAnimator must hold at least Replay.Stars
			// animators. Each revealed star becomes clickable.
			for (int i = 0; i < _opponent.Replay.Stars; ++i)
			{
				StarsAnimator[i].SetTrigger("Show");
				UIEventListener.Get(StarsAnimator[i].gameObject).onClickCustom += OnStarClicked;
				yield return new WaitForSeconds(0.25f);
			}
		}

		public void OnStarClicked(GameObject go)
		{
			go.GetComponent<Animator>().SetTrigger("Pressed");
		}

		public void OnOkClicked(GameObject go)
		{
			// The lock keeps repeated clicks from requesting the main screen more than once.
			if (_buttonLock)
				return;

			_buttonLock = true;
			StateManager.Display.ShowScreen("UIMainScreenView");
		}
	}
}
