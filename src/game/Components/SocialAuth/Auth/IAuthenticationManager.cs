/*
 * Declares an authentication manager. GetAuthData fetches a uid and auth pair and answers through
 * OnGetAuthData or OnError, and SetAuth stores a pair directly.
 */
using System;

namespace Assets.game.Components.SocialAuth.Auth
{
	public interface IAuthenticationManager
	{
		Action OnError { get; set; }
		Action<string, string> OnGetAuthData { get; set; }

		string Uid { get; }
		string Auth { get; }

		void GetAuthData();

		void SetAuth(string uid, string auth);
	}
}
