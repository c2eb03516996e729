/*
 * Parses a JSON server reply into SocialConnect profiles keyed by id. Each entry under
 * friends_social is a pair: the id, then a dictionary of fields. The fields are copied, the id is
 * added under "id", and the result builds the profile. A null or empty reply leaves Profiles
 * empty.
 */
using System.Collections.Generic;
using Assets.framework.social.requests.responses;
using assets.framework.core.repositories;
using fastJSON;
using Assets.framework.models.social_connect;

using Assets.game.logger;
using Assets.framework.core.utils;

namespace Assets.framework.social.social_ios.responses{
public class IosGetProfilesFromServerRequestResponse : IGetProfilesRequestResponse{
	
	public IosGetProfilesFromServerRequestResponse(string response)
	{
		GameLogger.Log(response);
		Profiles = new Dictionary<string, SocialConnect>();
		if(string.IsNullOrEmpty(response)) return;
		var raw0 = new RawNode(JSON.Instance.Parse(response));
		var friendsRaw = raw0.GetNode("friends_social",'/');
		foreach(var friend in friendsRaw.Array){
			var raw = new RawNode(friend);
			var dict = new Dictionary<string,object>();
			var id = raw.Array[0] as string;
			var v = new RawNode(raw.Array[1]);
			foreach(var o in v.Dictionary)
			{
				dict[o.Key] = o.Value;
			}
			dict["id"] = id;
			var newProfile = new SocialConnect(new RawNode(dict));
			Profiles[id] = newProfile;
		}
	}
	
	public Dictionary<string,SocialConnect> Profiles{get;private set;}
}
}
