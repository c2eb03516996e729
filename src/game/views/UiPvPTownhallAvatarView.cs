/*
 * Shows a PvP opponent's avatar, name and rating. Init creates a child avatar view under
 * AvatarPlace and writes the rating at once. The name and picture then come from one of two
 * places. For a fake friend they are read synchronously from local battle character data.
 * Otherwise they arrive later through the user lookup callback. Show and Hide drive the Animator's
 * Appear and Disappear triggers.
 */
using System;
using UnityEngine;
using Assets.game.stateManager;
using Assets.game.modelsView.content;
using Assets.game.modelsView.characters;
using Assets.game.views.Widgets;

using Assets.framework.models.pvp_maps;
using Assets.framework.models.social_connect;

namespace Assets.game.views
{
	public class UiPvPTownhallAvatarView : MonoBehaviour
	{
		public GameObject AvatarPlace;
		
		public UILabel OpponentName;
		public UILabel OpponentRating;
		
		private StateManager _stateManager;
		private Animator _animator;
		
		private UiAvatarView _avatarView;
		
		public void Init(StateManager stateManager, PvpBattle pvpBattle)
		{
			_stateManager = stateManager;
			_animator = GetComponent<Animator>();
			
			// The name stays blank until CharacterInit or the asynchronous user callback fills it.
			OpponentName.text = String.Empty;
			_avatarView = _stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view", true, false).GetComponent<UiAvatarView>();
			_avatarView.Init(_stateManager, 110, 110);
			
			OpponentRating.text = pvpBattle.OpponentRating.ToString();
			
			if (pvpBattle.FakeFriend)
			{
				CharacterInit(pvpBattle);
			}
			else
			{
				_stateManager.AllUsers.Get(pvpBattle.OpponentId, OnUserLoaded);
			}
		}

		private void CharacterInit(PvpBattle pvpBattle)
		{
			// The opponent id doubles as the key into local battle characters when the opponent is
			// a fake friend.
			BattleCharacterView battleCharacterView = _stateManager.Views.CharactersView.BattleCharacters[pvpBattle.OpponentId];

			if (_avatarView != null)
			{
				_avatarView.Load(_stateManager.Display.ResourcesImageUrl + battleCharacterView.AvatarPath);
			}
			
			OpponentName.text = Localization.Get(battleCharacterView.Name, String.Empty);
		}
		
		public void Hide()
		{
			// The opposite trigger is reset first so that a still-pending Appear cannot fire after
			// Disappear; Show does the reverse.
			_animator.ResetTrigger("Appear");
			_animator.SetTrigger("Disappear");
		}
		
		public void Show()
		{
			_animator.ResetTrigger("Disappear");
			_animator.SetTrigger("Appear");
		}
		
		public void DestroyAfterHide()
		{
			StopAllCoroutines();
			Destroy(gameObject);
		}
		
		private void OnUserLoaded(SocialConnect socialConnect)
		{
			// The user callback can arrive after the view is destroyed, and a destroyed Unity
			// label compares equal to null, so this check stops late updates.
			if (OpponentName == null || socialConnect == null) return;
			if (_avatarView != null)
			{
				_avatarView.Load(socialConnect.SocialInfo.PhotUrl);
			}
			
			OpponentName.text = socialConnect.SocialInfo.Name;
		}
	}
}
