/*
 * Obtains the uid and auth pair. It reuses the values kept in IosKeyChainStore, and otherwise logs
 * in at BattleLoginUrl with a device id. Both paths end in CallGetAuthData, which hands the pair
 * to the service before raising OnGetAuthData. A failed login raises OnError instead.
 */
using System;
using assets.framework.service;
using UnityEngine;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.Auth
{
	public class AuthenticationManager : IAuthenticationManager
	{
		private readonly IService _service;

		public Action OnError { get; set; }
		public Action<string, string> OnGetAuthData { get; set; }

		public string Uid { get; private set; }
		public string Auth { get; private set; }

		public AuthenticationManager(IService service)
		{
			_service = service;
		}

		public void GetAuthData()
		{

			string socialSpecificId = IosKeyChainStore.GetString("uid");
			string authString = IosKeyChainStore.GetString("auth");
			if (String.IsNullOrEmpty(socialSpecificId) || String.IsNullOrEmpty(authString))
			{
				string udid = IosKeyChainStore.GetString("udid");
				// The udid is stored on first use, so later logins send the same device id.
				if (String.IsNullOrEmpty(udid)) // First time user
				{
					udid = SystemInfo.deviceUniqueIdentifier;
					IosKeyChainStore.SetString("udid", udid);
				}
				string AuthUrl = _service.BattleLoginUrl + udid;
	            Assets.game.logger.GameLogger.Log(AuthUrl);
				// The login answer goes to AuthResponse, which stores uid and auth through SetAuth
				// so the next call skips the request.
				_service.SingleRequest(new assets.framework.service.Request(string.Empty, AuthUrl, null,
					AuthResponse, AuthError), false, 0d);
			}
			else
			{
				Uid = socialSpecificId;
				Auth = authString;
				CallGetAuthData();
			}
		}

		private void AuthError(RawNode obj)
		{
			CallError();
		}

		private void AuthResponse(RawNode obj)
		{
			SetAuth(obj.GetString("uid"), obj.GetString("auth"));
			CallGetAuthData();

		}

		private void CallGetAuthData()
		{
            // The service receives the pair before any listener is told.
            _service.SetAuth(Uid, Auth);
			if (OnGetAuthData != null)
			{
				OnGetAuthData(Uid, Auth);
			}

		}

		private void CallError()
		{
			if (OnError != null)
			{
				OnError();
			}
		}

		public void SetAuth(string uid, string auth)
		{
			Uid = uid;
			Auth = auth;

			IosKeyChainStore.SetString("uid", Uid);
			IosKeyChainStore.SetString("auth", Auth);
		}
	}
}
