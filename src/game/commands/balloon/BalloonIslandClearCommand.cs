/*
 * Sends the balloon island id from the params and reports no analytics event; params of another
 * type make "as" yield null, which throws when read.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.balloon;
using System.Collections.Generic;

namespace Assets.game.commands.balloon {
  public class BalloonIslandClearCommand : ICommand{
    public BalloonIslandClearCommand(CoreParams cp, IModelParams modelParams) {
      BalloonIslandIdParams balloonIslandIdParams = modelParams as BalloonIslandIdParams;
      Value = new Dictionary<string, object>
      {
        {"island", balloonIslandIdParams.BalloonIslandId}
      };
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
