/*
 * Asks the VK API for a user's friends with the nickname and photo_50 fields and reports the
 * outcome to the base SocialRequest through Complete. Execute sends the call. The plugin callback
 * reports "error" if the call failed, otherwise it passes on the raw response text, which
 * OnSuccess wraps in a VkGetFriendsRequestResponse.
 */
using Assets.framework.social.requests;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_vk.responses;
using Assets.game.logger;
using com.calroRix.VkUnityPlugin;
using Assets.game.Components.SocialAuth.socialData;

using assets.framework.service;
using assets.framework.core.repositories;
using Assets.game.Components.SocialAuth;
using System;

namespace Assets.framework.social.social_vk
{
	public class VkGetFriendsRequest : SocialRequest<IGetFriendsRequestResponse>{
        private const int Limit = 5000;
		private readonly string _userId;

		public VkGetFriendsRequest(IService service,string userId,Action<IGetFriendsRequestResponse> successCallback, Action<string> errorCallback=null, Action<string> cancelCallback=null)
		 : base(service, successCallback, errorCallback, cancelCallback)
		{
			_userId = userId;
		}
		
		public override void Execute ()
		{
			GameLogger.Log("VkGetFriendsRequest");
			var request = new VKRequest
			{
				url = "friends.get" + "?user_id=" + _userId +
							"&fields=nickname,photo_50",
				CallBackFunction = OnGetFriendsSuccess
			};
			VkApi.VkApiInstance.Call(request);
		}
		
		private void OnGetFriendsSuccess(VKRequest requestSocialData)
		{
			// On failure the message passed on is the fixed text "fail", not VK's error details.
			if(requestSocialData.error!=null) {Complete("error","fail");return;}
			Complete("success", requestSocialData.response);
		}
		
		/// <summary>
		/// Builds the typed friends list from the raw JSON text.
		/// </summary>
		protected override IGetFriendsRequestResponse OnSuccess(string response)
		{
			return new VkGetFriendsRequestResponse(response);
		}
    }
}
