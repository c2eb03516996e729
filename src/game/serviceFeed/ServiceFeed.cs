/*
 * Unity component that parses a JSON response string and passes its id, response text and error to
 * the service given in Init. Init must therefore run before SendResponse.
 */
using System;
using assets.framework.service;
using UnityEngine;
using Assets.game.logger;
using fastJSON;
using System.Collections.Generic;

namespace Assets.game.serviceFeed
{
	public class ServiceFeed : MonoBehaviour
	{
		#pragma warning disable 108,114
		#pragma warning disable 649
		private IService _service;

		public void Init(IService service)
		{
			_service = service;
		}

		public void SendResponse(String response)
		{
			GameLogger.Log("Response: " + response);

			Dictionary<String, object> d = (Dictionary<String, object>)JSON.Instance.Parse(response);
			String str = d.ContainsKey("response") == false ? String.Empty : (String)d["response"];
			// The error value is serialized back to JSON, so an object-valued error reaches the
			// service as a JSON string.
			String e = d.ContainsKey("error") == false ? String.Empty : JSON.Instance.ToJSON(d["error"]);

			#pragma warning disable 612
			_service.ReceiveResponse((String)d["id"], str, e);
			#pragma warning restore 612
		}
	}
}
