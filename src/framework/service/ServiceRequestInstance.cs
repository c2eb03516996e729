/*
 * Wraps one HTTP call to the game server. It is built with its URL, form variables and two
 * callbacks. Load decides whether to send at once or after a delay, and SendRequest starts a Unity
 * WWW download plus a timer that calls TryLoading. TryLoading hands the finished text, error and
 * bytes to ReceiveResponse, which turns the reply into a RawNode and routes it to the error or
 * complete callback, decompressing with zlib when compression was requested. The same instance can
 * be loaded again after a failure; only the first Load applies the delay.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.time;
using Assets.game.logger;
using Ionic.Zlib;
using UnityEngine;

namespace assets.framework.service
{
	public class ServiceRequestInstance
	{
		/// <summary>
		/// Delays shorter than this many seconds are not worth a timer, so Load sends immediately
		/// instead.
		/// </summary>
		private const float MinDelta = 0.3f;

	    public int Id {get; private set;}

        public double Ts { get; private set; }

        public double Compensation { get; private set; }

        public double LastSendTime { get; private set; }

		/// <summary>
		/// Shared counter for all instances; each constructor takes its current value as Id and
		/// then increments it, so ids run 0, 1, 2 in creation order.
		/// </summary>
		private static int _id;

		private readonly string _url;
		private Dictionary<string, object> _variables;
		private readonly bool _useRequestsCompression;
		private readonly Action<ServiceRequestInstance, RawNode> _onComplete;
		private readonly Action<ServiceRequestInstance, RawNode> _onError;

		public ServiceRequestInstance(double compensation, double ts, string url,
			Dictionary<string, object> variables, bool useRequestsCompression,
			Action<ServiceRequestInstance, RawNode> onComplete, 
			Action<ServiceRequestInstance, RawNode> onError)
		{
			Id = _id;
		    Compensation = compensation;

			_id++;
			_url = url;

			_variables = variables;
			_useRequestsCompression = useRequestsCompression;
			_onComplete = onComplete;
			_onError = onError;
		    Ts = ts;
		}

		public Dictionary<string, object> GetData()
		{
			Dictionary<string, object> data = new Dictionary<string, object> ();

			data ["id"] = Id;

			data ["url"] = _url;

            data["variables"] = _variables;

			data ["is_compression"] = _useRequestsCompression;

			data["ts"] = Ts;
			return data;
		}

	    private WWW _www;
        private Assets.game.Timer _timer;
	    private RawNode _rawNode;

	    /// <summary>
	    /// There are three cases. A non-empty transport error becomes a node with error and text
	    /// keys. A body containing the substring error is parsed as JSON as is, without
	    /// decompression. Anything else is parsed after zlib decompression of bytes when
	    /// compression is on. A parse or decompression exception yields a node whose error key
	    /// holds the raw body. The text key matters to WebService, which retries when it equals
	    /// connect.
	    /// </summary>
	    public void ReceiveResponse(string response, string error, byte[] bytes)
	    {
		    GameLogger.Log("id =" + _id + "  Error= " + error +"\nresponse= " + response);

		    if (!string.IsNullOrEmpty(error))
		    {
			    GameLogger.Log("Error: request");
                var tmp = new Dictionary<string, object>();
				tmp.Add("error", error);
				tmp.Add("text", response);
			    var res = tmp;
			    _rawNode = new RawNode(res);
		    }
            else if(response.Contains("error"))
            {
                var result = fastJSON.JSON.Instance.Parse(response);
                _rawNode = new RawNode(result);
            }
		    else
		    {
			    try
			    {
				    GameLogger.Log("Response: " + response);
			        string responseText;
				    if (_useRequestsCompression)
				    {
					    GameLogger.Log("Start decompression");
					  responseText = ZlibStream.UncompressString(bytes);
					    GameLogger.Log("Finish decompression");
				    }
				    else
				    {
					    responseText = response;
				    }

			        GameLogger.Log("Response: " + responseText);

			        var result = fastJSON.JSON.Instance.Parse(responseText);
				    _rawNode = new RawNode(result);
			    }
			    catch (Exception e)
			    {
				    GameLogger.LogError(_url + " : " + e.Message);
                    var tmp = new Dictionary<string, object>();
                    tmp.Add("error", response);
                    var res = tmp;
				    _rawNode = new RawNode(res);
			    }
		    }

		    if (_rawNode != null)
		    {
				// A node counts as a failure when it has no array items and carries an error key,
				// or when it is the shared empty node; a reply with array data goes to the
				// complete callback even if it also has an error key.
				if ((_rawNode.Array.Count == 0 && _rawNode.CheckKey("error")) || _rawNode == RawNode.emptyNode)
					_onError(this, _rawNode);
				else
					_onComplete(this, _rawNode);
		    }
		    else 
			    _onError(this, RawNode.emptyNode);
	    }

	    /// <summary>
	    /// Does nothing until the download has finished, so it relies on _timer calling it again;
	    /// once the download is done, the timer is disposed before the reply is handled.
	    /// </summary>
	    private void TryLoading()
	    {
	        if (!_www.isDone) 
                return;

	        _timer.Dispose();
        
	        string response = string.Empty;

	        // No response headers plus an error means the server was never reached; the body is
	        // replaced by connect so the caller can treat it as retryable.
	        if (_www.responseHeaders.Count == 0 && !string.IsNullOrEmpty(_www.error))
		        response = "connect";
	        else response = _www.text;

	      ReceiveResponse(response, _www.error, _www.bytes);
	    }

		private int _loadCount;
		private double _tsStartLoad;


		/// <summary>
		/// deltaAccelerationTime is the gap the service last measured between server send time and
		/// game request time, and deltaRequestTime is how long this request has waited; their
		/// difference is the remaining delay. Example: a gap of 2.0 s and a wait of 0.5 s gives 1.5
		/// s, sent by a timer; a gap of 0.6 s and a wait of 0.5 s gives 0.1 s, below MinDelta, so
		/// it is sent now.
		/// </summary>
		public void Load(double lastRequestTs, double lastSendTs, double currentTime)
		{
			_loadCount++;

			double deltaAccelerationTime = lastSendTs - lastRequestTs;
			double deltaRequestTime = currentTime - Ts;
			double delta = deltaAccelerationTime - deltaRequestTime;

			// Repeated loads (retries), negative delays and requests with zero compensation skip
			// the delay.
			if (_loadCount > 1 || delta<0 || Compensation == 0)
				delta = 0;

			if (delta < MinDelta)
				SendRequest ();
			else 
				Assets.game.Timer.Create((float)delta, SendRequest, true);
		}


		/// <summary>
		/// With variables the request is a POST form that also carries an integer ts field from
		/// TimeValue.GetUnixTime; with null variables it is a plain GET of the URL. Values are sent
		/// as their ToString text.
		/// </summary>
		private void SendRequest()
		{
			WWWForm form = null;
			if (_variables != null)
			{
				form = new WWWForm ();
				form.AddField ("ts", (int)TimeValue.GetUnixTime ());
				
				foreach (KeyValuePair<string,object> value in _variables)
					form.AddField (value.Key, value.Value.ToString ());
			}

            var str = "id =" + _id + " ts" + TimeValue.GetUnixTimeDouble() + "   " + _url + "  data = " +
                      fastJSON.JSON.Instance.ToJSON(_variables);

            GameLogger.Log(str);

            _www = form == null ? new WWW(_url) : new WWW(_url, form);

			_timer = Assets.game.Timer.Create (0.2f, TryLoading, false);
		}
	}
}
