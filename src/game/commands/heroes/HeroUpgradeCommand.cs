/*
 * Sends the id of the Hero taken with GetSelf and reports a "hero_upgrade" crystals update for it.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.heroes;
using System.Collections.Generic;

namespace Assets.game.commands.heroes
{
  public class HeroUpgradeCommand : ICommand 
  {
    public HeroUpgradeCommand(CoreParams cp, IModelParams modelParams) {
      Hero hero = cp.stack.GetSelf<Hero>();

      Value = new Dictionary<string, object>
      {
        {"hero", hero.Id}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("hero_upgrade", hero.Id);
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
