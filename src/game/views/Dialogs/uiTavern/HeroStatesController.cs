/*
 * Drives one tavern hero through display states, each a HeroState object built once in the
 * constructor and stored by enum key. Switching takes two steps: SetState records the target and
 * asks the current state to leave, and the new state is entered only when that state reports back
 * through OnOutState. UpdateState chooses the target in priority order from tutorial mode,
 * requirements, purchase, upgrade and cooldown. Hero model events for upgrade, skips, hire and buy
 * also trigger transitions. Destroy tears down every state and detaches those events.
 */
using System.Collections.Generic;
using Assets.framework.models.heroes;
using Assets.game.views.Dialogs.uiTavern.HeroViewStates;
using Assets.game.stateManager;

namespace Assets.game.views.Dialogs.uiTavern
{
	public class HeroStatesController
	{
		/// <summary>
		/// Idle has no entry in _states. It is the default value of _currentState until a state is
		/// entered, but it cannot be passed to SetState.
		/// </summary>
		public enum HeroStates
		{
			Idle,
			HeroCooldown,
			UpgradeCooldown,
			BattleRedy,
			RequirementFail,
			BonusHeroRequirementFail,
			TutorialRequirementFail,
			HeroUpgrade,
			BuyHero,
			FindMatch
		}

		private HeroStates _newState;
		private HeroStates _currentState;
		private HeroState _currentHeroState;
		private readonly Hero _hero;
		private readonly UiHeroController _uiHeroController;
		private StateManager _stateManager;
		private readonly Dictionary<HeroStates, HeroState> _states = new Dictionary<HeroStates, HeroState>();

		public HeroStatesController(StateManager stateManager, Hero hero, UiHeroController uiHeroController)
		{
			_hero = hero;
			_uiHeroController = uiHeroController;
			_stateManager = stateManager;

			_states.Add(HeroStates.HeroCooldown, new HeroCooldownState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.UpgradeCooldown, new UpgradeCooldownState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.BattleRedy, new BattleReadyState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.RequirementFail, new RequirementFailState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.BonusHeroRequirementFail, new BonusHeroRequirementFailState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.TutorialRequirementFail, new TutorialRequirementFailState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.HeroUpgrade, new ShowUpgradeState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.BuyHero, new BuyHeroState(stateManager, _hero, uiHeroController));
			_states.Add(HeroStates.FindMatch, new FindMatchState(stateManager, _hero, uiHeroController));

			AttachEvents();
		}

		public void SetState(HeroStates state)
		{
			_newState = state; // return on out state event

			// With a current state, the switch waits for that state to call OnOutState. The very
			// first call enters the new state directly.
			if (_currentHeroState != null)
			{
				_currentHeroState.OutState();
			}
			else
			{
				SimpleSetState();
			}
		}

		private void OnOutState()
		{
			// Clearing the old state's delegate before switching means a later OutState from that
			// state cannot trigger another switch into _newState.
			_currentHeroState.OnOutState = null;
			SimpleSetState();
		}

		private void SimpleSetState()
		{
			_currentState = _newState;
			// Indexing throws KeyNotFoundException for a state without an entry, such as Idle.
			_currentHeroState = _states[_currentState];
			_currentHeroState.OnOutState += OnOutState;
			_currentHeroState.InState();
		}
			
		public void UpdateState()
		{
			// During the tutorial, every hero except id "0" is shown as blocked, whatever else
			// holds.
			if (_uiHeroController.Tavern.IsTutorial && _hero.Id != "0")
			{
				SetState(HeroStates.TutorialRequirementFail);
			}
			else
			{
                var heroView = _stateManager.Views.HeroesView[_hero.Id];
                // A bonus hero with unmet requirements is checked before the generic requirement
                // failure. BuyHero applies only when the hero is unbought and the price has a
                // Path.
                if (heroView.IsBonusHero && !_hero.Requirement.Check())
                {
                    SetState(HeroStates.BonusHeroRequirementFail);
                }
                else if (!_hero.Requirement.Check())
				{
					SetState(HeroStates.RequirementFail);
				}
                else if (!_hero.Bought && _hero.Price.Path != null)
                {
                    SetState(HeroStates.BuyHero);
                } 
                else if (_hero.InUpgrade())
				{
					SetState(HeroStates.UpgradeCooldown);
				}
				else if (_hero.InCooldown())
				{
					SetState(HeroStates.HeroCooldown);
				}
				else
				{
					SetState(HeroStates.BattleRedy);
				}
			}
		}
			
		private void OnUpgrade(assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams param)
		{
			SetState(HeroStates.UpgradeCooldown);
		}

		private void OnSkipCooldown(assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams param)
		{
			// A cooldown skip that arrives while the upgrade view is open leaves that view in
			// place.
			if (_currentState != HeroStates.HeroUpgrade)
			{
				SetState(HeroStates.BattleRedy);
			}
		}

		private void OnSkipUpgrade(assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams param)
		{
			SetState(HeroStates.BattleRedy);
		}

		private void OnHire(assets.framework.core.events.CoreParams arg1, assets.framework.core.events.IModelParams arg2)
		{
			// Hire changes no state. It is forwarded to the BattleReady state object even when
			// that state is not the current one.
			var state = (BattleReadyState)_states[HeroStates.BattleRedy];
			state.OnHire();
		}

		private void OnBuy(assets.framework.core.events.CoreParams cp, assets.framework.core.events.IModelParams param)
		{
			SetState(HeroStates.BattleRedy);
		}

		private void AttachEvents()
		{
			_hero.Event.Attach(_hero.HeroEvent.Upgrade, OnUpgrade, "UiHeroController - AttachEvents");
			_hero.Event.Attach(_hero.HeroEvent.SkipCooldown, OnSkipCooldown, "UiHeroController - AttachEvents");
			_hero.Event.Attach(_hero.HeroEvent.SkipUpgrade, OnSkipUpgrade, "UiHeroController - AttachEvents");
			_hero.Event.Attach(_hero.HeroEvent.Hire, OnHire, "UiHeroController - AttachEvents");
			_hero.Event.Attach(_hero.HeroEvent.Buy, OnBuy, "UiHeroController - AttachEvents");
		}

		private void DetachEvents()
		{
			_hero.Event.Detach(_hero.HeroEvent.Upgrade, OnUpgrade);
			_hero.Event.Detach(_hero.HeroEvent.SkipCooldown, OnSkipCooldown);
			_hero.Event.Detach(_hero.HeroEvent.SkipUpgrade, OnSkipUpgrade);
			_hero.Event.Detach(_hero.HeroEvent.Hire, OnHire);
			_hero.Event.Detach(_hero.HeroEvent.Buy, OnBuy);
		}

		public void Destroy()
		{
			// All states are destroyed before the events are detached. After this, _states is
			// empty, so any SetState call would throw.
			foreach (var state in _states)
			{
				state.Value.Destroy();
			}

			_states.Clear();
			DetachEvents();
		}

		public HeroStates CurrentState()
		{
			return _currentState;
		}
	}
}
