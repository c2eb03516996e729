/*
 * A Vk panel for the settings dialog that shows an avatar and a player name, a button opening a
 * game link, and a group button. The group button either opens the group link or asks the social
 * service to join the group. It subscribes to the player's social info for the service's type, so
 * the avatar and name refresh when that info changes. At start it asks the service whether the
 * player is a group member, and the group button stays inactive until the answer arrives.
 * _isVkGroupMember decides the group button's label and what a click on it does. DestroyController
 * unsubscribes and clears _socialInfo, which the membership callback checks before it touches any
 * widget.
 */
using Assets.game.Components;
using Assets.framework.models.social_connect;
using Assets.game.logger;
using Assets.game.Components.SocialAuth;
using Assets.game.views.Buttons;
using Assets.game.views.Settings;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UIVkSettingsButtonController : UISettingsButtonController
	{
		public UIWidget GameVkPlacer;
		public UIWidget GroupVkPlacer;

		public GameObject AvatarPlacer;

		public UILabel Name;

		private UiAvatarView _avatarView;

		private UiButtonTextController _gameVkButtonView;
		private UiButtonTextController _groupVkButtonView;

		private bool _isVkGroupMember;
		private ISocialInfo _socialInfo;

		protected override void InitButtons()
		{
			base.InitButtons();

			// Kept in a field so DestroyController can unsubscribe from the same object that was
			// subscribed to here.
			_socialInfo = StateManager.Player.SocialConnect.Data[SocialService.Type];
			_socialInfo.OnChanged += OnChanged;

			_avatarView = StateManager.Display.AddChild(AvatarPlacer, "ui_avatar_view", true, false).GetComponent<UiAvatarView>();
			_avatarView.Init(StateManager, 90, 90, false, 64, false);

			// The name stays empty until OnChanged finds a non-empty name.
			Name.text = string.Empty;

			var placer = GameVkPlacer.GetComponent<ButtonPlacer>();

			_gameVkButtonView = StateManager.Display.AddChild(GameVkPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false).GetComponent<UiButtonTextController>();
			_gameVkButtonView.Init(StateManager, placer);
			_gameVkButtonView.TextLabel.text = Localization.Get("ui-settings-vk-game", "Game VK");
			UIEventListener.Get(_gameVkButtonView.gameObject).onClickCustom += OnGameVkConnectClicked;

			placer = GroupVkPlacer.GetComponent<ButtonPlacer>();
			_groupVkButtonView = StateManager.Display.AddChild(GroupVkPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false).GetComponent<UiButtonTextController>();
			_groupVkButtonView.Init(StateManager, placer);
			_groupVkButtonView.TextLabel.text = Localization.Get("ui-settings-vk-group", "Group VK");
			UIEventListener.Get(_groupVkButtonView.gameObject).onClickCustom += OnGroupVkClicked;

			// The membership check answers later. The direct OnChanged call fills the avatar and
			// name from the data already loaded.
			CheckIsVkGroupMember();
			OnChanged(string.Empty, string.Empty);
		}

		private void OnChanged(string s, string s1)
		{
			// Both arguments are ignored, and the info is read again from player data. An empty
			// photo URL or name leaves the previous avatar or text as it was.
			var info = StateManager.Player.SocialConnect.Data[SocialService.Type];

			if (!string.IsNullOrEmpty(info.PhotUrl))
			{
				_avatarView.Load(info.PhotUrl, 1f);
			}
			if (!string.IsNullOrEmpty(info.Name))
			{
				Name.text = info.Name;
			}
		}

		private void OnGroupVkClicked(GameObject go)
		{
			// A member goes straight to the group link. For anyone else the button goes inactive
			// while the service is asked to join, and OnJoinGameGroup handles the result.
			if (_isVkGroupMember)
			{
				Application.OpenURL(Localization.Get("ui-settings-view-vk-group-url", "https://vk.com/example_group"));
			}
			else
			{
				_groupVkButtonView.ChangeState(ButtonColor.Inactive);
				StateManager.SocialServices.SocialService.JoinGameGroup(OnJoinGameGroup);
			}
		}

		private void OnJoinGameGroup(bool result)
		{
			// If the panel is not initialized, the join result is dropped and no widget is
			// updated.
			if (!_isInitialized)
			{
				return;
			}

			UpdateVkGroupButton(result);
			if (_isVkGroupMember)
			{
				Application.OpenURL(Localization.Get("ui-settings-view-vk-group-url", "https://vk.com/example_group"));
			}
		}

		private void CheckIsVkGroupMember()
		{
			_groupVkButtonView.ChangeState(ButtonColor.Inactive);
			// The answer is dropped once DestroyController has cleared _socialInfo, so no destroyed widget is touched.
			StateManager.SocialServices.SocialService.CheckIsGameGroupMember(isGroupMember =>
			{
				if (_socialInfo != null)
				{
					UpdateVkGroupButton(isGroupMember);
				}
			});
		}

		private void UpdateVkGroupButton(bool isGroupMember)
		{
			// Restores the colour set on the placer, which undoes the inactive state. The label
			// key is "move" for members and "join" otherwise.
			_isVkGroupMember = isGroupMember;
			var buttonColor = GroupVkPlacer.GetComponent<ButtonPlacer>().ButtonColor;
			_groupVkButtonView.ChangeState(buttonColor);
			_groupVkButtonView.TextLabel.text = Localization.Get(_isVkGroupMember ? "ui-settings-vk-group-move" : "ui-settings-vk-group-join", "Group VK");
		}

		private void OnGameVkConnectClicked(GameObject go)
		{
			Application.OpenURL(Localization.Get("ui-settings-view-vk-game-url", "https://vk.com/example_game"));
		}

		public override void UpdateView()
		{
			base.UpdateView();

			// Relabels both buttons after a language change, keeping the group label in line with
			// the stored membership.
			_gameVkButtonView.TextLabel.text = Localization.Get("ui-settings-vk-game", "Game VK");
			_groupVkButtonView.TextLabel.text = Localization.Get(_isVkGroupMember ? "ui-settings-vk-group-move" : "ui-settings-vk-group-join", "Group VK");
		}

		public override void DestroyController()
		{
			base.DestroyController();
			// The event is unsubscribed after the base teardown. Clearing _socialInfo is what the
			// pending membership callback checks.
			_socialInfo.OnChanged -= OnChanged;
			_socialInfo = null;
		}
	}
}
