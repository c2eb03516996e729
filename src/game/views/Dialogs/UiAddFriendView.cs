/*
 * Shows an invite dialog: friends from the social service of the NotApp user type, each with a
 * toggle, plus select-all and send buttons. LoadContent waits one frame, builds the buttons, and
 * then LoadFriends creates up to 20 items spread over several frames. OnInput filters the list
 * through LoadFriendsFromPool, which reuses the item objects, keeps toggle states by uid and
 * leaves out uids that were already invited. SendAll collects the toggled uids, destroys their
 * items, records them and opens one request box per uid. A separate queue, _friendsSend, is sent
 * one request at a time through SendRequest and its callbacks. _selectAllInProgress mutes
 * CheckSendButtonActivity while toggles are changed in bulk.
 */
namespace Assets.game.views.Dialogs
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Assets.game.Components;
	using Assets.framework.social.requests.responses;
	using Assets.game.Components.SocialAuth;
	using Assets.game.logger;
	using Assets.game.views.Buttons;
	using UnityEngine;
	using Assets.framework.models.social_connect;

	public class UiAddFriendView : UiDialogController
	{
		public UIScrollView ScrollFriends;
		public UIGrid GridFriends;
		public GameObject SendAllButtonPlacer;
		public GameObject SelectAllButtonPlacer;
		public UILabel FindLabel;

		private List<GameObject> _friendsList;
		private List<ISocialInfo> _friends;
		/// <summary>
		/// Uids already invited through SendAll; LoadFriendsFromPool removes them from every new
		/// result.
		/// </summary>
		private List<string> _addedFriends = new List<string>();

		/// <summary>
		/// Starts as true, to match the checkbox-ON icon set in InitButtons.
		/// </summary>
		private bool _isAllSelected = true;
		/// <summary>
		/// While this is set, CheckSendButtonActivity returns at once, so changing many toggles
		/// does not recompute the buttons once per item.
		/// </summary>
		private bool _selectAllInProgress;

		private UiButtonIconTextController _selectAllButtonController;
		/// <summary>
		/// Uids waiting for SendRequest. The first one is removed on success or error, and the
		/// whole queue is cleared on cancel.
		/// </summary>
		private List<string> _friendsSend = new List<string>();
		/// <summary>
		/// Allows only one outstanding request from SendRequest at a time.
		/// </summary>
		private bool _isSending;
		private ISocialService _socialService;

		protected override void Init()
		{
			base.Init();
			HeadLabel.text = Localization.Get("ui-invite_friends");
			_socialService = StateManager.SocialServices.SocialService;
			_friendsList = new List<GameObject>();
		}

		protected override IEnumerator LoadContent()
		{
			yield return new WaitForEndOfFrame();
			InitButtons();
			yield return StartCoroutine(LoadFriends());
		}

		private void InitButtons()
		{
			var placer = SendAllButtonPlacer.GetComponent<ButtonPlacer>();
			var newBtn = StateManager.Display.AddChild(SendAllButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false).GetComponent<UiButtonTextController>();
			newBtn.GetComponent<UiButtonController>().Init(StateManager, placer);
			newBtn.TextLabel.text = Localization.Get("ui-send");

			UIEventListener.Get(newBtn.gameObject).onClickCustom += SendAll;

			placer = SelectAllButtonPlacer.GetComponent<ButtonPlacer>();
			_selectAllButtonController = StateManager.Display.AddChild(SelectAllButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false).GetComponent<UiButtonIconTextController>();
			_selectAllButtonController.GetComponent<UiButtonIconTextController>().Init(StateManager, placer);
			_selectAllButtonController.TextLabel.text = Localization.Get("ui-select_all");

			var cv = StateManager.Views.ContentsView["TopList_CheckboxON"];
			_selectAllButtonController.Icon.atlas = StateManager.Display.LoadAtlas(cv);
			_selectAllButtonController.Icon.spriteName = cv.Sprite;

			UIEventListener.Get(_selectAllButtonController.gameObject).onClickCustom += SelectAll;
		}

		private IEnumerator LoadFriends(string mask = null)
		{
			_friends = _socialService.GetRandomFriends(TypeUsers.NotApp, 20, mask);

			for (var i = 0; i < _friends.Count; i++)
			{
				var friend = _friends[i];
				var friendGo = StateManager.Display.AddChild(GridFriends.gameObject, "UiAddFriendViewItem", true, false);
				var friendItem = friendGo.GetComponent<UiAddFriendViewItem>();
				friendItem.Init(StateManager, friend);
				EventDelegate.Add(friendItem.Toggle.onChange, CheckSendButtonActivity);
				_friendsList.Add(friendGo);

				// Yields after items 0, 3, 6 and so on, so about three items are created per
				// frame; 20 friends give seven yields inside the loop.
				if (i % 3 == 0)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			yield return new WaitForEndOfFrame();
			// Positions are laid out once, after every item exists, and then the scroll view is
			// reset to the top.
			GridFriends.Reposition();
			ScrollFriends.ResetPosition();
			yield return new WaitForEndOfFrame();
		}

		private void LoadFriendsFromPool(string mask = null)
		{
			_selectAllInProgress = true;

			// Saves the toggle state of every visible item by uid, so a friend who shows up again
			// in the new result keeps their selection.
			var toggleDict = new Dictionary<string, bool>();
			foreach (var go in _friendsList)
			{
				if (go.activeSelf)
				{
					var item = go.GetComponent<UiAddFriendViewItem>();
					toggleDict[item.FriendId.Uid] = item.Toggle.value;
				}
			}

			// With no mask, 10 friends are requested; with a mask, no count is passed.
			_friends = _socialService.GetRandomFriends(TypeUsers.NotApp, string.IsNullOrEmpty(mask) ? 10 : (int?)null, mask);

			// Removes at most one entry per invited uid. The break is needed because removing from
			// _friends ends its enumeration.
			foreach (var uid in _addedFriends)
			{
				foreach (var socialInfo in _friends)
				{
					if (socialInfo.Uid == uid)
					{
						_friends.Remove(socialInfo);
						break;
					}
				}
			}

			var numFriends = _friends.Count;

			var k = 0;
			// Reuses the existing objects in order and hides the surplus. For example, 8 objects
			// and 5 friends show 5 and hide 3; 8 objects and 12 friends fill all 8, and the loop
			// below creates 4 more.
			foreach (var go in _friendsList)
			{
				if (k < numFriends)
				{
					go.SetActive(true);
					var item = go.GetComponent<UiAddFriendViewItem>();
					item.Set(_friends[k]);
					if (toggleDict.ContainsKey(_friends[k].Uid))
					{
						item.Toggle.value = toggleDict[_friends[k].Uid];
					}
					else
					{
						item.Toggle.value = false;
					}
					k++;
				}
				else
				{
					go.SetActive(false);
				}
			}

			if (k < numFriends)
			{
				for (var i = k; i < numFriends; i++)
				{
					var friendGo = StateManager.Display.AddChild(GridFriends.gameObject, "UiAddFriendViewItem", true, false);
					var friendItem = friendGo.GetComponent<UiAddFriendViewItem>();
					friendItem.Init(StateManager, _friends[i]);
					if (toggleDict.ContainsKey(_friends[i].Uid))
					{
						friendItem.Toggle.value = toggleDict[_friends[i].Uid];
					}
					else
					{
						friendItem.Toggle.value = false;
					}
					// Only newly created items need the toggle listener; the reused ones were
					// given it when they were created.
					EventDelegate.Add(friendItem.Toggle.onChange, CheckSendButtonActivity);
					_friendsList.Add(friendGo);
				}
			}

			GridFriends.Reposition();
			// The flag is cleared first, so the explicit call below really recomputes the send
			// button and select-all state.
			_selectAllInProgress = false;

			CheckSendButtonActivity();
			RefreshSelectAllButton();
		}

		/// <summary>
		/// The index j moves forward only past unselected items, because a removal shifts the next
		/// item into slot j. For example, with [A*, B, C*]: step 0 removes A, step 1 skips B (j
		/// becomes 1), and step 2 removes C, which now sits at index 1.
		/// </summary>
		private void SendAll(GameObject go)
		{
			var uids = new List<string>();
			var count = _friendsList.Count;
			var j = 0;
			for (var i = 0; i < count; i++)
			{
				var item = _friendsList[j].GetComponent<UiAddFriendViewItem>();
				if (item.Toggle.value)
				{
					uids.Add(item.FriendId.Uid);
					EventDelegate.Remove(item.Toggle.onChange, CheckSendButtonActivity);
					NGUITools.Destroy(_friendsList[j]);
					_friendsList.Remove(_friendsList[j]);
				}
				else
				{
					j++;
				}
			}

			foreach (var friend in _friendsList)
			{
				var item = friend.GetComponent<UiAddFriendViewItem>();
				if (item.Toggle.value)
				{
					uids.Add(item.FriendId.Uid);
					EventDelegate.Remove(item.Toggle.onChange, CheckSendButtonActivity);
					NGUITools.Destroy(friend);
				}
			}

			_addedFriends.AddRange(uids);

			// Each uid gets its own request box with a one-element list, using the player's info
			// for the service's type.
			foreach (var uid in uids)
			{
				if (StateManager != null)
				{
					_socialService.ShowBoxRequest(StateManager.Player.SocialConnect.Data[_socialService.Type], new List<string> { uid }, StateManager.Views.SocialAttachments["invite_friend_post"], OnBoxRequestSuccess, OnBoxRequestError, OnBoxRequestCancell);
				}
			}

			// The dialog closes when no items are left; otherwise the scroll and grid are laid out
			// again for the remaining items.
			if (_friendsList.Count == 0)
			{
				Hide();
			}
			else
			{
				ScrollFriends.ResetPosition();
				GridFriends.Reposition();
			}

			CheckSendButtonActivity();
		}

		private void SendRequest()
		{
			// Does nothing when the queue is empty or a request is still outstanding.
			if (_friendsSend.Count == 0 || _isSending)
			{
				return;
			}

			_isSending = true;
			// Loads the player's social data by the service uid; OnPlayerSocialLoaded then opens
			// one box for the whole queue.
			StateManager.AllUsers.Get(StateManager.Service.Uid, OnPlayerSocialLoaded);
		}

		private void OnPlayerSocialLoaded(SocialConnect socialConnect)
		{
			if (socialConnect == null)
			{
				return;
			}

			if (StateManager != null)
			{
				_socialService.ShowBoxRequest(socialConnect.Data[_socialService.Type], _friendsSend, StateManager.Views.SocialAttachments["invite_friend_post"], OnBoxRequestVkSuccess, OnBoxRequestVkError, OnBoxRequestVkCancell);
			}
		}

		public void SelectAll(GameObject go)
		{
			_selectAllInProgress = true;
			// Flips the select-all state and applies it to visible items only; hidden pool items
			// are always switched off.
			_isAllSelected = !_isAllSelected;

			foreach (var friend in _friendsList)
			{
				if (friend.activeSelf)
				{
					friend.GetComponent<UiAddFriendViewItem>().Toggle.value = _isAllSelected;
				}
				else
				{
					friend.GetComponent<UiAddFriendViewItem>().Toggle.value = false;
				}
			}

			_selectAllInProgress = false;

			CheckSendButtonActivity();
			RefreshSelectAllButton();
		}

		private void RefreshSelectAllButton()
		{
			var cv = StateManager.Views.ContentsView["TopList_CheckboxOFF"];
			if (_isAllSelected)
			{
				cv = StateManager.Views.ContentsView["TopList_CheckboxON"];
			}

			_selectAllButtonController.Icon.atlas = StateManager.Display.LoadAtlas(cv);
			_selectAllButtonController.Icon.spriteName = cv.Sprite;
		}

		public void CheckSendButtonActivity()
		{
			// Skipped during bulk toggle changes; the bulk caller runs it once at the end.
			if (_selectAllInProgress)
			{
				return;
			}

			var anyActive = false;
			var anyNotActive = false;
			foreach (var go in _friendsList)
			{
				if (go.gameObject.activeSelf)
				{
					if (go.GetComponent<UiAddFriendViewItem>().Toggle.value)
					{
						anyActive = true;
					}
					else
					{
						anyNotActive = true;
					}
				}
				else
				{
					// Hidden pool items are forced off, so they can never be counted or sent.
					go.GetComponent<UiAddFriendViewItem>().Toggle.value = false;
				}
			}

			// The send button shows only when at least one visible item is checked. Select-all
			// counts as on when no visible item is unchecked, which is also the case when no items
			// are visible.
			SendAllButtonPlacer.SetActive(anyActive);
			_isAllSelected = !anyNotActive;
			RefreshSelectAllButton();
		}

		private void OnBoxRequestVkSuccess(IRequestResponse response)
		{
			var showResposne = (IShowBoxRequestResponse)response;
			GameLogger.Log("OnBoxRequestSuccess: " + showResposne.Response);
			if (_friendsSend.Count > 0)
			{
				// Drops the first queued uid, clears the busy flag and calls SendRequest again,
				// which continues while uids remain.
				_friendsSend.RemoveAt(0);
			}

			_isSending = false;
			SendRequest();
		}

		private void OnBoxRequestVkError(string error)
		{
			GameLogger.Log("OnBoxRequestError: " + error);
			if (_friendsSend.Count > 0)
			{
				_friendsSend.RemoveAt(0);
			}

			_isSending = false;
			SendRequest();
		}

		private void OnBoxRequestVkCancell(string error)
		{
			GameLogger.Log("OnBoxRequestCancell: " + error);
			// Cancelling empties the queue, so SendRequest sends nothing more.
			_friendsSend.Clear();
			_isSending = false;
		}

		/// <summary>
		/// These callbacks serve the per-uid boxes opened by SendAll and only log the result.
		/// </summary>
		private void OnBoxRequestSuccess(IRequestResponse response)
		{
			var showResposne = (IShowBoxRequestResponse)response;
			GameLogger.Log("OnBoxRequestSuccess: " + showResposne.Response);
		}

		private void OnBoxRequestError(string error)
		{
			GameLogger.Log("OnBoxRequestError: " + error);
		}

		private void OnBoxRequestCancell(string error)
		{
			GameLogger.Log("OnBoxRequestCancell: " + error);
		}

		public void OnInput()
		{
			// The search text is lower-cased with invariant culture before it is used as the mask.
			var mask = FindLabel.text.ToLowerInvariant();
			LoadFriendsFromPool(mask);
		}
	}
}
