/*
 * Builds a map from each raw friend entry's uid to its social_uid, reading missing fields as empty
 * strings; if a uid repeats, the later entry's value wins.
 */
using System.Collections.Generic;
using Assets.framework.social.requests.responses;
using assets.framework.core.repositories;
using Facebook.Unity;

namespace Assets.framework.social.social_fb.responses{
public class GetFriendsUidRequestResponse : IGetFriendsUidRequestResponse{
	
	public GetFriendsUidRequestResponse(RawNode response)
	{
		FriendIds = new Dictionary<string, string>();
		foreach(var friend in response.Array){
			var raw = new RawNode(friend);
			FriendIds[raw.GetString("uid",string.Empty)] = raw.GetString("social_uid",string.Empty);
		}
	}

	public Dictionary<string, string> FriendIds{get;private set;}
}
}
