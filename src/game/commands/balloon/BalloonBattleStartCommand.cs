/*
 * Sends the id of the PveBattle taken with GetSelf under "island" and reports a crystals update
 * with the fixed label "battle" rather than that id.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.pve_maps.zones.battles;
using System.Collections.Generic;

namespace Assets.game.commands.balloon {
  public class BalloonBattleStartCommand : ICommand{
    public BalloonBattleStartCommand(CoreParams cp, IModelParams modelParams) {
      PveBattle pveBattle = cp.stack.GetSelf<PveBattle>();
      Value = new Dictionary<string, object> {
        {"island", pveBattle.Id}
      };
      GameAnalyticsManager.Instance.SendCrystalsUpdate("balloon_battle_start", "battle");
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
