/*
 * Names the booster after the last dot-separated segment of the stack path; the premium variant
 * inherits this unchanged.
 */
using assets.framework.commands;
using assets.framework.core.events;
using System.Collections.Generic;

namespace Assets.game.commands.actions {
  public class BoosterMadeCommand : ICommand {
    public BoosterMadeCommand(CoreParams cp, IModelParams modelParams) {
      string cpPath = cp.stack.GetPathString();
      // For a path "a.b.c" this gives "c"; with no dot, LastIndexOf returns -1, so the whole path
      // is kept.
      string part = cpPath.Substring(cpPath.LastIndexOf('.') + 1);

      Value = new Dictionary<string, object> {
        {"booster", part}
      };
    }

    public Dictionary<string, object> Value { get; private set; }
  }

  public class BoosterMadePremiumCommand : BoosterMadeCommand {
    public BoosterMadePremiumCommand(CoreParams cp, IModelParams modelParams) : base(cp, modelParams) {}
  }
}
