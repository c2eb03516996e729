/*
 * Supplies the fixed pair of uid 0 and auth 1 without any request or storage, and passes it first
 * to the service and then to OnGetAuthData, all within the GetAuthData call.
 */
using System;
using assets.framework.service;

namespace Assets.game.Components.SocialAuth.Auth
{
	public class LocalAuthenticationManager : IAuthenticationManager
	{

		private readonly IService _service;

		public Action OnError { get; set; }
		public Action<string, string> OnGetAuthData { get; set; }

		public string Uid { get; private set; }
		public string Auth { get; private set; }

		public LocalAuthenticationManager(IService service)
		{
			_service = service;
		}


		public void GetAuthData()
		{
			SetAuth("0", "1");
			CallGetAuthData();
		}
		private void CallGetAuthData()
		{
            _service.SetAuth(Uid, Auth);
			if (OnGetAuthData != null)
			{
				OnGetAuthData(Uid, Auth);
			}
		}

		/// <summary>
		/// Unlike the keychain-based manager, this only sets the two properties.
		/// </summary>
		public void SetAuth(string uid, string auth)
		{
			Uid = uid;
			Auth = auth;
		}
	}
}
