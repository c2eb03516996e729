/*
 * Parses VK friends.get JSON into VkSocialData entries by walking response.items, filling each
 * entry from its fields and setting its uid to the numeric id as text. The direct casts throw if
 * the JSON has any other shape.
 */
using System.Collections.Generic;
using Assets.framework.social.requests.responses;
using assets.framework.core.repositories;
using fastJSON;
using Assets.framework.core.utils;
using Assets.game.Components.SocialAuth;
using Assets.game.Components.SocialAuth.socialData;

namespace Assets.framework.social.social_vk.responses{
public class VkGetFriendsRequestResponse : IGetFriendsRequestResponse{
	
	public VkGetFriendsRequestResponse(string response)
	{
		Friends = new List<ISocialInfo>();
		var dictionary = (Dictionary<string, object>)JSON.Instance.Parse(response);
		var responseObject = (Dictionary<string, object>)dictionary["response"];
		var items = (List<object>)responseObject["items"];
		foreach(var item in items)
		{
			var obj = (Dictionary<string, object>) item;
			var vkfriend = new VkSocialData(null);
			var socialInfoFriendRaw = new RawNode(obj);
			vkfriend.UpdateData(socialInfoFriendRaw);
			// A missing id gives the uid "0".
			vkfriend.SetUid(socialInfoFriendRaw.GetLong("id",0).ToString());
			Friends.Add(vkfriend);
		}
	}
	
	public List<ISocialInfo> Friends{get;private set;}
}
}
