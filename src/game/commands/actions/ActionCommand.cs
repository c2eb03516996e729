/*
 * The constructor does all the work: the Action taken from the stack with GetSelf supplies the id
 * that is sent as "action" and reported to analytics. The daily bonus and shop commands add
 * nothing and only give the same behaviour its own type.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.actions;
using System.Collections.Generic;

namespace Assets.game.commands.actions {
  public class ActionCommand : ICommand
  {
    public ActionCommand(CoreParams cp, IModelParams modelParams) {
      Action action = cp.stack.GetSelf<Action>();
      Value = new Dictionary<string, object>
      {
        {"action", action.Id}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("action", action.Id);
    }

    public Dictionary<string, object> Value { get; private set; }
  }

  public class DailyBonusActionCommand : ActionCommand
  {
    public DailyBonusActionCommand(CoreParams cp, IModelParams modelParams) : base(cp, modelParams) {}
  }

  public class ShopActionCommand : ActionCommand
  {
    public ShopActionCommand(CoreParams cp, IModelParams modelParams) : base(cp, modelParams) {}
  }
}
