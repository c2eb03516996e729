/*
 * Sends an empty payload; neither the stack nor the params are read.
 */
using assets.framework.commands;
using assets.framework.core.events;
using System.Collections.Generic;

namespace Assets.game.commands.balloon {
  public class BalloonGenerateCommand : ICommand{
    public BalloonGenerateCommand(CoreParams cp, IModelParams modelParams) {
      Value = new Dictionary<string, object>();
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
