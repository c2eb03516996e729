using System.Collections.Generic;
using Assets.framework.models.heroes;
using Assets.game.Components;
using Assets.game.stateManager;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The hired hero looks for an opponent. Other heroes cannot start a search meanwhile; when the
	/// opponent's town has loaded, the tavern closes and the PvP screen opens. A failed check
	/// returns the card to its state.
	/// </summary>
	public class FindMatchState : HeroState
	{
		private FindFriendController _findFriend;

		public FindMatchState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			HeroController.LockPvp(true);
			HeroController.ButtonPlace.SetActive(false);
			HeroController.Tavern.ShowFindMatchView(Hero, HeroController.FriendId);

			_findFriend = new FindFriendController(StateManager, HeroController.FriendId, Hero);
			_findFriend.IsTutorial = HeroController.Tavern.IsTutorial;
			_findFriend.OnRequirementCheckFalse += HeroController.UpdateHeroStates;
			_findFriend.OnPriceCheckFalse += HeroController.UpdateHeroStates;
			_findFriend.OnShieldCheckFalse += HeroController.UpdateHeroStates;
			_findFriend.OnLoaded += OnOpponentLoaded;
			_findFriend.FindMatch();
		}

		private void OnOpponentLoaded(Dictionary<string, object> param)
		{
			HeroController.Hide();
			if (StateManager.TutorialDirector.IsEnabled)
			{
				StateManager.TutorialDirector.ShowTutorialPvpScreen(param);
			}
			else
			{
				StateManager.Display.ShowScreen("UIPvPScreenView", param);
			}
		}

		protected override void Release()
		{
			base.Release();
			if (_findFriend != null)
			{
				_findFriend.Destroy();
				_findFriend = null;
			}
		}

		protected override void OnClear()
		{
			var tavern = HeroController.Tavern;
			tavern.StopScrollTavern();
			tavern.HideFindMatchView();
			// The search view hid the close button; it stays hidden in the tutorial.
			tavern.CloseButtonPlacer.SetActive(!tavern.IsTutorial);
			HeroController.ButtonPlace.SetActive(true);
			HeroController.LockPvp(false);
		}
	}
}
