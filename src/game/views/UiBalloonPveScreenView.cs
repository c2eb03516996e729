/*
 * Adapts the PvE battle screen to balloon islands, always using the player's balloon "0". It
 * overrides the base screen's hooks: it shows the map button after each non-tutorial turn and
 * attaches the balloon reward to the battle-complete params. It also opens balloon-specific
 * victory and loss dialogs and sends an analytics event with the battle id for each.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.balloon;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.rewards.results;
using Assets.framework.models.balloon.islands;
using Assets.game.match3.model;
using UniLinq;

namespace Assets.game.views
{
    public class UiBalloonPveScreenView : UiPvEScreenView
    {
        /// <summary>
        /// Empty, so the base screen's actions after the info windows do not run for balloon
        /// battles.
        /// </summary>
        protected override void AfterInfoWindowsActions()
        {
        }

        protected override void OnEndTurn(CoreParams cp, IModelParams modelParams)
        {
            if (!_isTutorial)
            {
                _mapButton.SetActive(true);
            }
        }

        /// <summary>
        /// The reward is awarded and stored in the params before base.OnBattleCompleted runs, so
        /// the base handling gets params that already carry the balloon reward.
        /// </summary>
        protected override void OnBattleCompleted(CoreParams cp, IModelParams modelParams)
        {
            var battleParams = (CompleteBattleParams) modelParams;
            var reward = StateManager.Player.Balloons["0"].Reward;
            var rewardResult = (IRewardResult) reward.Award();
            battleParams.SetBalloonRewardResult(rewardResult);

            base.OnBattleCompleted(cp, battleParams);
        }

        /// <summary>
        /// Marks the discovered chest of this island as opened before showing the victory dialog;
        /// _pveBattle is cast to BalloonIsland.
        /// </summary>
        protected override void ShowVictoryDialog(CompleteBattleParams battleParams)
        {
            var balloon = StateManager.Player.Balloons["0"];
            balloon.DiscoveredChestOpened(_pveBattle as BalloonIsland);
            GameAnalyticsManager.SendDesignEvent("Balloon:Victory:battle_" + _pveBattle.Id);
            StateManager.Display.ShowDialog("UIBalloonVictoryDialog", new Dictionary<string, object> {{"match3Map", MapModel}, {"battle", _pveBattle}, {"battleParam",battleParams}});
        }

        /// <summary>
        /// Picks the loss state. Any "bonus_chest" cells left give DefeatChest; otherwise any "ice"
        /// trigger cells give DefeatPlates. With neither left, the island is marked clear on the
        /// balloon and DefeatEmpty is used.
        /// </summary>
        protected override void ShowLooseDialog()
        {
            var notDoneState = BalloonLooseState.DefeatChest;
            var chestHasNoUsed = MapModel.GetAllCells(cell => MapModel.IsCompareId(cell, "bonus_chest"));
            if (!chestHasNoUsed.Any())
            {
                var platesHasNoUsed = MapModel.GetAllCells(cell => MapModel.IsTrigger(cell, "ice"));
                if (platesHasNoUsed.Any())
                {
                    notDoneState = BalloonLooseState.DefeatPlates;
                }
                else
                {
                    var balloon = StateManager.Player.Balloons["0"];
                    balloon.IslandClear(_pveBattle.Id);
                    notDoneState = BalloonLooseState.DefeatEmpty;
                }
            }
            GameAnalyticsManager.SendDesignEvent("Balloon:Loose:battle_" + _pveBattle.Id);
            StateManager.Display.ShowDialog("UIBalloonLooseDialog",
                                            new Dictionary<string, object>
                                            {
                                                    { "notDoneState", notDoneState },
                                                    { "Match3Map", MapModel },
                                                    { "battle", _pveBattle },
                                            });
        }
    }
}
