/*
 * Shares a feed post with an image to the target user through the Facebook share dialog. The
 * result is reported through Complete, where the post id becomes an FbWallPostRequestResponse.
 * Without an image, Execute does nothing and no callback fires.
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
	public class FbWallPostRequest : SocialRequest<IWallPostRequestResponse>
	{
		private readonly ISocialInfo _sourceUser;
		private readonly ISocialInfo _targetUser;
		private readonly SocialAttachment _attachment;

		public FbWallPostRequest(IService service,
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
			if (!string.IsNullOrEmpty(_attachment.FbImage))
			{
				// This setting is a static property on FB.Mobile, so it stays in effect for later
				// shares too.
				FB.Mobile.ShareDialogMode = ShareDialogMode.WEB;
                
				// The title field is a localization key looked up here and goes to FeedShare as
				// the link name; the text field is used as is, as the link description.
				string secondTitle = Localization.Get(_sourceUser.Sex != Sex.Female ? _attachment.TitleMale : _attachment.TitleFemale, string.Empty);
				string title = _sourceUser.Sex != Sex.Female ? _attachment.TextMale : _attachment.TextFemale;

                FB.FeedShare(
                    _targetUser.Uid,
                    new Uri(_attachment.FbLinks[0].Href),
                    secondTitle,
                    "Totem Rush",
                    title,
                    new Uri(_attachment.FbImage),
                    string.Empty,
                    HandleResult
                );
			}
		}

		private void HandleResult(IShareResult result)
		{
			if (result == null)
			{
				return;
            }

			// Success is reported only when there is neither an error nor a cancel; the post id, not
			// the raw text, is passed on.
			if (!string.IsNullOrEmpty(result.Error))
			{
				GameLogger.Log("FB Wallpost Error: " + result.Error);
				Complete("error", result.Error);
			}

			else if (!result.Cancelled && !string.IsNullOrEmpty(result.RawResult))
			{
				// A cancelled share, or one with an empty raw result, ends with no callback at
				// all.
				Complete("success", result.PostId);
			}
		}

		protected override IWallPostRequestResponse OnSuccess(string response)
		{
			return new FbWallPostRequestResponse(response);
		}
	}
}
