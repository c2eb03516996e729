/*
 * Sends the balloon island id from the params and reports a crystals update labelled
 * "balloon_island".
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.balloon;
using System.Collections.Generic;

namespace Assets.game.commands.balloon {
  public class BalloonChestOpenCommand : ICommand{
    public BalloonChestOpenCommand(CoreParams cp, IModelParams modelParams) {
      // With "as", params of another type give null, and the next line throws
      // NullReferenceException.
      BalloonIslandIdParams balloonIslandIdParams = modelParams as BalloonIslandIdParams;
      Value = new Dictionary<string, object>
      {
        {"island", balloonIslandIdParams.BalloonIslandId}
      };
      GameAnalyticsManager.Instance.SendCrystalsUpdate("balloon_chest_opened", "balloon_island");
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
