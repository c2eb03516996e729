/*
 * Sends the id of the Hero taken with GetSelf and reports it to analytics twice: once as a
 * crystals update and once as a crystals-amount design event, both named "hero_skip_upgrade".
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.heroes;
using System.Collections.Generic;

namespace Assets.game.commands.heroes
{
  public class HeroSkipUpgradeCommand : ICommand 
  {
    public HeroSkipUpgradeCommand(CoreParams cp, IModelParams modelParams) {
      Hero hero = cp.stack.GetSelf<Hero>();

      Value = new Dictionary<string, object>
      {
        {"hero", hero.Id}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("hero_skip_upgrade", hero.Id);
      GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("hero_skip_upgrade", hero.Id, true);
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
