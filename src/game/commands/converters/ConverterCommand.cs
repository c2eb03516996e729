/*
 * Sends the converter from the stack and the Source amount from the params, and reports a crystals
 * update for the converter; the direct cast throws for any other params type.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.converters;
using System.Collections.Generic;

namespace Assets.game.commands.converters {
  public class ConverterCommand : ICommand {
    public ConverterCommand(CoreParams cp, IModelParams modelParams) {
      ConverterParams cp2 = (ConverterParams)modelParams;
      Converter converter = cp.stack.GetSelf<Converter>();

      Value = new Dictionary<string, object> {
        {"converter", converter.Id},
        {"amount", cp2.Source}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("converter", converter.Id);
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
