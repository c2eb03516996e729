/*
 * Parses the JSON built by FbGetFriendsRequest back into FbSocialData friends, app users first and
 * invitable users after; an empty response gives an empty list.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.framework.social.requests.responses;
using Assets.game.Components.SocialAuth;
using Assets.game.Components.SocialAuth.socialData;
using fastJSON;

namespace Assets.framework.social.social_fb.responses
{
	public class FbGetFriendsRequestResponse : IGetFriendsRequestResponse
	{
		public List<ISocialInfo> Friends { get; private set; }

		public FbGetFriendsRequestResponse(string response)
		{
			Friends = new List<ISocialInfo> ();

			if(string.IsNullOrEmpty(response))return;

			RawNode rawNode = new RawNode (JSON.Instance.Parse(response));

		    foreach (object item in rawNode.GetNode("app_users", '/').Array)
		    {
		        var tmp = item as Dictionary<string, object>;

		        // Only app users get the is_app_user flag, added to the parsed dictionary before
		        // it is wrapped so UpdateData sees it.
		        tmp["is_app_user"] = true;
		        var friend = new FbSocialData(null);
                RawNode friendRawNode = new RawNode(tmp);
                friend.UpdateData(friendRawNode);
		        // The uid comes from the item's id field, or is empty when that field is absent.
		        friend.SetUid(friendRawNode.GetString("id", string.Empty));
                Friends.Add(friend);
		    }

			foreach (object item in rawNode.GetNode ("invitable_users", '/').Array) {
				var friend = new FbSocialData(null);
				RawNode friendRawNode = new RawNode(item);
				friend.UpdateData(friendRawNode);
				friend.SetUid(friendRawNode.GetString("id", string.Empty));
				Friends.Add(friend);
			}
		}
	}
}
