/*
 * Publishes an Open Graph story for the player. Execute picks a localized message and object and
 * posts the action through FB.API. HandleResult reports the outcome through Complete, where the
 * success text becomes an FbUserStoryPostRequestResponse. Several missing inputs end Execute
 * early, and then no callback fires at all.
 */
using System;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_fb.responses;
using Facebook.Unity;

using assets.framework.service;
using Assets.framework.social.requests;
using Assets.game.Components.SocialAuth;
using Assets.game.modelsView.social;
using Assets.game.logger;

namespace Assets.framework.social.social_fb
{
    public class FbUserStoryPostRequest : SocialRequest<IWallPostRequestResponse>
	{
		private readonly ISocialInfo _sourceUser;
		private readonly ISocialInfo _targetUser;
		private readonly SocialAttachment _attachment;

		public FbUserStoryPostRequest(IService service,
			ISocialInfo sourceUser, ISocialInfo targetUser, SocialAttachment attachment,
			Action<IWallPostRequestResponse> onWallPostSuccess, Action<string> onWallPostFail)
			: base (service, onWallPostSuccess, onWallPostFail)
		{
			_sourceUser = sourceUser;
			_targetUser = targetUser;
			_attachment = attachment;
		}

		public override void Execute()
		{
		    // Without an action id there is nothing to post.
		    if(string.IsNullOrEmpty(_attachment.FbStory.ActionId))
		        return;

		    // A null locale becomes empty, which then falls back to en_US unless ObjectsId holds
		    // an empty key.
		    var locale = string.IsNullOrEmpty(_sourceUser.Locale) ? string.Empty : _sourceUser.Locale;
			var data = new System.Collections.Generic.Dictionary<string, string>();

            if(!_attachment.FbStory.ObjectsId.ContainsKey(locale))
                locale = "en_US";

		    // Profile stories point at the target user's uid instead of a localized object, and
		    // they need that uid to be set.
		    if (_attachment.FbStory.ObjectType == "profile")
		    {
		        string assignTargetId = _targetUser.Uid;

                if (string.IsNullOrEmpty(assignTargetId)) return;
                
		        // Any sex other than Female gets the male text.
		        var message = _sourceUser.Sex != Sex.Female
		            ? _attachment.TextMaleLocaleBased(locale)
		            : _attachment.TextFemaleLocaleBased(locale);
                
		        data["description"] = message;
		        data["profile"] = assignTargetId;
                data["fb:explicitly_shared"] = "true";

				FB.API("/me/totemrush:" + _attachment.FbStory.ActionId, HttpMethod.POST, HandleResult, data); 
            }
            else
            {
                // Even after the en_US fallback the object may be missing, and then nothing is
                // posted.
                if (!_attachment.FbStory.ObjectsId.ContainsKey(locale)) return;

                var message = _sourceUser.Sex != Sex.Female
                    ? _attachment.TextMaleLocaleBased(locale)
                    : _attachment.TextFemaleLocaleBased(locale);

                data["description"] = message;
                data["fb:explicitly_shared"] = "true";
                // The object type name itself is the parameter key, with the object id for the
                // chosen locale as its value.
                data[_attachment.FbStory.ObjectType] = _attachment.FbStory.ObjectsId[locale];
                FB.API("/me/totemrush:" + _attachment.FbStory.ActionId, HttpMethod.POST, HandleResult, data);
            }
		}

		private void HandleResult(IGraphResult result)
		{
			if (result == null)
			{
				return;
			}

			// An error reports "error" and stops; otherwise "success" is reported if a raw
			// result is present.
			if (!string.IsNullOrEmpty(result.Error))
			{
				GameLogger.Log("FB UserStory Error: " + result.Error);
				Complete("error", result.Error);
				return;
			}

		    GameLogger.Log("result.RawResult: " + result.RawResult);
			if (!string.IsNullOrEmpty(result.RawResult))
			{
				var id = result.RawResult;
				Complete("success", id);
			}
		}

		protected override IWallPostRequestResponse OnSuccess(string response)
		{
			return new FbUserStoryPostRequestResponse(response);
		}
	}
}
