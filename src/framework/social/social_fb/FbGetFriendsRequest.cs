/*
 * Collects the player's friends from the Facebook Graph API page by page, up to 5000 per page.
 * Each page's data items are appended to _appUsersList, and paging.next is followed until no
 * further page exists. The lists are then serialized as JSON under app_users and invitable_users
 * and passed to Complete, which hands the text to FbGetFriendsRequestResponse for parsing.
 */
using System;
using System.Collections.Generic;
using Assets.framework.social.requests;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_fb.responses;
using Assets.game.logger;
using Facebook.Unity;

using assets.framework.core.repositories;
using assets.framework.models.time;
using assets.framework.service;

namespace Assets.framework.social.social_fb
{
	public class FbGetFriendsRequest : SocialRequest<IGetFriendsRequestResponse>
	{
		private const int Limit = 5000;

		private readonly List<object> _appUsersList;
		private readonly List<object> _invitableUsersList;

		public FbGetFriendsRequest(IService service, Action<IGetFriendsRequestResponse> successCallback,
			Action<string> errorCallback = null, Action<string> cancelCallback = null)
			: base(service, successCallback, errorCallback, cancelCallback)
		{
			_appUsersList = new List<object>();
			_invitableUsersList = new List<object> ();
		}

		public override void Execute()
		{
			GameLogger.Log("IosGetFriendsRequest");

			GetNext("me/friends?fields=picture,first_name,last_name,gender&limit=" + Limit);
		}

		private void OnGetFriendsSuccess(IGraphResult result)
		{
			// A failed page still completes with success, carrying whatever earlier pages
			// collected, so the caller never sees an error here.
			if (!string.IsNullOrEmpty(result.Error))
			{
				GameLogger.Log(result.RawResult);
                var res = new Dictionary<string, object>
				{
					{"app_users", _appUsersList},
					{"invitable_users", _invitableUsersList }
				};

				Complete("success", fastJSON.JSON.Instance.ToJSON(res));

				return;
			}

            GameLogger.Log(result.RawResult);
			RawNode rawNode = new RawNode (fastJSON.JSON.Instance.Parse(result.RawResult));

            var result1 = rawNode.GetNode("data", '/').Array;
			_appUsersList.AddRange (result1);

			RawNode pagingRawNode = rawNode.GetNode("paging", '/');

			if (pagingRawNode.CheckKey("next"))
			{
				GetNext(pagingRawNode.GetString("next", string.Empty));
			}
			else
			{
                var res = new Dictionary<string, object>
				{
					{"app_users", _appUsersList},
					{"invitable_users", _invitableUsersList }
				};

				var data = fastJSON.JSON.Instance.ToJSON(res);

				Complete("success", data);
			}
		}

		private void GetNext(string nextPageUrl)
		{
		    // The next link is a full URL; stripping the versioned Graph host prefix leaves the
		    // relative path FB.API expects. Links with another prefix are passed unchanged.
		    nextPageUrl = nextPageUrl.Replace("https://graph.facebook.com/v2.3/", string.Empty);
			FB.API(nextPageUrl, HttpMethod.GET, OnGetFriendsSuccess, null);
		}

		protected override IGetFriendsRequestResponse OnSuccess(string response)
		{
			return new FbGetFriendsRequestResponse(response);
		}
	}
}
