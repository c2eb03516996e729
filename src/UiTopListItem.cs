/*
 * Fills one row of a rating top list from a FriendRating: its position, medal, rating amount, and
 * an avatar with a name. Init must run first, because it stores the StateManager and rating that
 * every other member reads. A row shows either an existing user or an "add friend" invite slot,
 * and the player's own row is highlighted and gets a fireworks effect. Character entries take
 * their name and avatar from the local battle-character table, while real users are fetched
 * through AllUsers.Get and filled in by a later callback. Clicking the invite slot loads the
 * player's own social record, then opens a social request box aimed at this row's user id.
 */
using System.Collections.Generic;
using Assets.framework.models.ratings;
using Assets.framework.models.social_connect;
using Assets.framework.social.requests.responses;
using Assets.game;
using Assets.game.logger;
using Assets.game.views.Dialogs.topList;
using Assets.game.views.Widgets;
using UnityEngine;
using Assets.game.modelsView.characters;
using Assets.game.modelsView.content;
using Assets.game.views.Field.AnimationViews;
using Assets.game.stateManager;
using Assets.game.Components.SocialAuth;

public class UiTopListItem : MonoBehaviour
{
	public UIWidget AvatarPlacer;
	public UILabel NameLabel, RatingLabel;
	public GameObject RatingIcon;
	public UILabel PositionLabel;
	public GameObject AddFriendGameObject;
	public UILabel AddFriendLabel;
	public GameObject PlayerBackground, FriendBackground;
	public UISprite Medal;
	public UIWidget Root;
	public TweenScale TweenScale;
	public TweenPosition TweenPosition;

	private StateManager _stateManager;
	private FriendRating _rating;
	private UiAvatarView _avatarView;
	private int _position;
	private TopListItemType _type;
	private bool _isPlayer;
	private AnimationView _fireworks;

	/// <summary>
	/// Setting the position also rebuilds the medal and reads _stateManager, so it needs Init
	/// first. Any value of 3 or less gets a sprite keyed by the number (2 looks up
	/// "TopList_2Place_Small"), and anything above 3 hides the medal.
	/// </summary>
	public int Id
	{
		get { return _position; }
		set
		{
			_position = value;
			PositionLabel.text = _position.ToString();
			if (_position > 3)
			{
				Medal.enabled = false;
			}
			else
			{
				var sprite = _stateManager.Views.ContentsView["TopList_" + _position + "Place_Small"];
				Medal.atlas = _stateManager.Display.LoadAtlas(sprite);
				Medal.spriteName = sprite.Sprite;
				Medal.enabled = true;
			}
			
		}
	}

	/// <summary>
	/// Labels and the medal are set before the avatar view is created, and the name/avatar lookup
	/// runs last, so the result always finds _avatarView ready. setFriendBackground only has an
	/// effect on non-player rows that have a FriendBackground assigned.
	/// </summary>
	public void Init(StateManager stateManager, TopListItemType type, FriendRating rating, int position,
		bool isPlayer = false, bool isAddNewFriend = false, bool setFriendBackground = false, TopListType topListType = TopListType.Horizontal)
	{
		_stateManager = stateManager;
		_position = position;
		_type = type;
		_rating = rating;
		_isPlayer = isPlayer;
		if (isPlayer)
		{
			NameLabel.color = new Color32(255, 255, 255, 255);
			RatingLabel.color = new Color32(255, 255, 255, 255);
			PositionLabel.color = new Color32(255, 255, 255, 255);

			// The player background appears only in the horizontal layout.
			PlayerBackground.SetActive(topListType == TopListType.Horizontal);
			// The fireworks are created here but play only when PlayInTopFx is called.
			var fireworks = _stateManager.Display.AddChild(gameObject, "fx_toplist_fireworks", false);
			_fireworks = fireworks.GetComponent<AnimationView>();
			_fireworks.Init(_stateManager, new Dictionary<string, object>());
			
			if (FriendBackground != null)
			{
				FriendBackground.SetActive(false);
			}
		}
		else
		{
			if (FriendBackground != null)
			{
				if (setFriendBackground)
				{
					FriendBackground.SetActive(true);
				}
			}
		}
		// This uses the same threshold as the Id setter, so only positions 3 and below look up a
		// medal sprite.
		if (position > 3)
		{
			Medal.enabled = false;
		}
		else
		{
			var sprite = _stateManager.Views.ContentsView["TopList_" + position + "Place_Small"];
			Medal.atlas = _stateManager.Display.LoadAtlas(sprite);
			Medal.spriteName = sprite.Sprite;
		}
		if (!isAddNewFriend)
		{
			InitAppUser();
		}
		else
		{
			InitNewUser();
		}

		var avatarView = _stateManager.Display.AddChild(AvatarPlacer.gameObject, "ui_avatar_view");
		_avatarView = avatarView.GetComponent<UiAvatarView>();
		_avatarView.Init(_stateManager, 84, 84, false, 64);
		if (isPlayer)
		{
			// Raises the whole player row to depth 200 so it draws above the other rows.
			_stateManager.Display.SetDepthRecursively(transform, 200);
		}
		// Character entries resolve at once from local data. Real users arrive asynchronously
		// through OnUserLoaded.
		if (rating.IsCharacter)
		{
			CharacterInit();
		}
		else
		{
			stateManager.AllUsers.Get(rating.UserId, OnUserLoaded);
		}
	}

	public void PlayInTopFx()
	{
		if (_fireworks != null)
			_fireworks.Play();
	}

	private void CharacterInit()
	{
		var character = _stateManager.Views.CharactersView.BattleCharacters[_rating.UserId];
		if (_avatarView != null)
		{
			_avatarView.Load(_stateManager.Display.ResourcesImageUrl + character.AvatarPath);
		}
		NameLabel.text = Localization.Get(character.Name, string.Empty);
	}

	private void OnUserLoaded(SocialConnect socialConnect)
	{
		// Returns early when the label's Unity object has been destroyed (it then compares equal
		// to null) or when no user record came back.
		if (NameLabel == null || socialConnect == null)
		{
			return;
		}
		if (_avatarView != null)
		{
			_avatarView.Load(socialConnect.SocialInfo.PhotUrl);
		}
		NameLabel.text = socialConnect.SocialInfo.Name;
	}

	public void SetAmount(int amount)
	{
		// GetDigitString receives a thin space (U+2009) as its separator argument.
		RatingLabel.text = GameHelper.GetDigitString(amount, "\u2009");
	}

	public string GetUserId()
	{
		return _rating.UserId;
	}

	private void InitAppUser()
	{
		// Position 4 displays as "4." here, whereas the Id setter writes the bare number.
		PositionLabel.text = _position + ".";
		RatingLabel.text = GameHelper.GetDigitString(_rating.Rating, "\u2009");
		AddFriendGameObject.gameObject.SetActive(false);
	}

	private void InitNewUser()
	{
		PositionLabel.gameObject.SetActive(false);
		RatingLabel.gameObject.SetActive(false);
		NameLabel.gameObject.SetActive(false);
		AddFriendGameObject.SetActive(true);
		AddFriendLabel.text = Localization.Get("ui-add_new_friend", string.Empty);
	}

	/// <summary>
	/// Loads the current player's own social record first, because ShowBoxRequest needs the
	/// player's data for the active social network.
	/// </summary>
	public void OnAddNewUserClick()
	{
		_stateManager.AllUsers.Get(_stateManager.Service.Uid, OnPlayerSocialLoaded);
	}

	private void OnPlayerSocialLoaded(SocialConnect socialConnect)
	{
		if (socialConnect == null)
		{
			return;
		}
		if (_stateManager != null)
		{
			// socialConnect.Data is indexed by the active service type, and the request lists only
			// this row's user id as its recipient.
			_stateManager.SocialServices.SocialService.ShowBoxRequest(socialConnect.Data[_stateManager.SocialServices.SocialService.Type],
				new List<string> { _rating.UserId }, _stateManager.Views.SocialAttachments["invite_friend_post"],
				OnBoxRequestSuccess, OnBoxRequestError, OnBoxRequestCancell);
		}
	}

	/// <summary>
	/// The success, cancel and error callbacks only log; the row itself does not change.
	/// </summary>
	private void OnBoxRequestSuccess(IRequestResponse response)
	{
		var showBoxRequestResponse = (IShowBoxRequestResponse)response;
		GameLogger.Log("OnWallPostSuccess: " + showBoxRequestResponse.Response);
	}

	private void OnBoxRequestCancell(string error)
	{
		GameLogger.Log("OnWallPostError: " + error);
	}

	private void OnBoxRequestError(string error)
	{
		GameLogger.Log("OnWallPostError: " + error);
	}
}
