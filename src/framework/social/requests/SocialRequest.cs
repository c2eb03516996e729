/*
 * Base for social network requests. Subclasses implement Execute to call the network and report
 * the outcome by key through Complete. They also implement OnSuccess, which turns the success text
 * into a typed result for the success callback. RequestLoad lets a subclass send a plain request
 * through the game's IService instead.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.time;
using assets.framework.service;
using Assets.game;
using Assets.game.logger;
using UnityEngine;

namespace Assets.framework.social.requests
{
	public abstract class SocialRequest<T>
	{
		public string Id { get; private set; }
		protected string SendMessage { get; private set; }

		private readonly Action<T> _successCallback;
		private readonly Dictionary<string, Action<string>> _callbacks;
        public IService Service;
        
		public SocialRequest(IService service, Action<T> successCallback,
			Action<string> errorCallback = null, Action<string> cancelCallback = null)
		{

		    Service = service;

		    // The Id is the type name plus the current Unix time with dots removed: time 12.5 in
		    // FbWallPostRequest gives FbWallPostRequest_125.
		    Id = (GetType().Name + "_" + TimeValue.GetUnixTimeDouble()).Replace(".",string.Empty);
			_successCallback = successCallback;
			_callbacks = new Dictionary<string, Action<string>> ();

			_callbacks ["success"] = OnInnerSuccess;
			_callbacks ["error"] = errorCallback;
			_callbacks ["cancel"] = cancelCallback;
		}

        /// <summary>
        /// A null param is replaced by an empty dictionary; the request always goes out
        /// uncompressed.
        /// </summary>
        protected void RequestLoad(string url, Action<RawNode> response, Action<RawNode> error, Dictionary<string, object> param = null)
        {
            if (param == null)
            {
                param = new Dictionary<string, object>();
            }
            Service.SingleRequest(new Request(string.Empty, url, param, response, error), false);
        }

		protected abstract T OnSuccess(string response);

		/// <summary>
		/// result must be success, error or cancel; any other key throws from the dictionary
		/// lookup, and a missing error or cancel callback is silently skipped.
		/// </summary>
		public void Complete(string result, string data)
		{
			Action<string> callback = _callbacks [result];

			if (callback != null)
				callback.Invoke (data);
		}

		private void OnInnerSuccess(string response)
		{
			_successCallback.Invoke(OnSuccess(response));
		}

		private WWW _www;
		private Assets.game.Timer _timer;

		public virtual void Execute()
		{ }
	}
}
