/*
 * Queues game requests and sends them one at a time, building URLs on one randomly chosen base URL
 * unless a request brings its own. Callers add single requests with SingleRequest or batch them
 * with PackageRequest. Batched ones are merged into one package request before any later single
 * request or on the next Send tick, so order is kept. Send runs from a timer, starts the head of
 * Requests and blocks further sends through _isSending until a callback clears it. Replies arrive
 * from the instance's own download or through ReceiveResponse by request id, and SetTs then
 * updates the timing that Send and ServiceRequestInstance.Load use.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.time;
using Assets.game.Components;
using Assets.game.logger;
using UniLinq;
using Random = System.Random;

namespace assets.framework.service
{
	public class WebService : IService
	{
		public string Uid { get; private set; }
		public string Auth { get; private set; }
		public string BattleLoginUrl { get; private set;}
		public string LoginUrl { get; private set ;}
		/// <summary>
		/// Seconds of accumulated lag after which Send stops and reports a connection error.
		/// </summary>
		private const double TimeWait = 60;

		/// <summary>
		/// FIFO of requests waiting to go out; retryable failures are put back at index 0 so they
		/// are sent next.
		/// </summary>
		private List<ServiceRequestInstance> Requests = new List<ServiceRequestInstance>();
		private readonly string _url;

		private bool _isSending;

	    private double _tsServerSend;
        private double _tsLastSendRequest;

	    private List<Request> _packageRequest = new List<Request>();

		/// <summary>
		/// Keyed by the request Id as a string, which is the form ReceiveResponse receives.
		/// </summary>
		private Dictionary<string, ServiceRequestInstance> _pendingRequests = new Dictionary<string, ServiceRequestInstance>();

		private static readonly DateTime UnixTime = new DateTime (1970, 1, 1);


		public WebService(string[] urls, string battleLoginUrl)
		{
			BattleLoginUrl = battleLoginUrl;


			Random click = new Random();
			// Picks an index in 0..n-1: with three URLs, a draw of 0.7 gives floor(2.1) = 2.
			_url = urls[(int)Math.Floor(click.NextDouble() * urls.Count())];
			_timerSend = Assets.game.Timer.Create (1, Send, false);
		}

	    public void SetAuth(string uid, string auth)
		{
			Uid = uid;
			Auth = auth;

			// BattleLoginUrl is joined to Uid with no separator, so any slash must already be at
			// its end.
			LoginUrl = BattleLoginUrl + Uid + "/" + Auth;
		}

		private bool isInited;
		private NetworkChecker _networkChecker;

		/// <summary>
		/// Send starts no request until this has been called; it also supplies the error display
		/// used on timeout.
		/// </summary>
		public void SetNetworkChecker (NetworkChecker networkChecker)
		{
			_networkChecker = networkChecker;
			isInited = true;
		}

		public double GetUnixTimeDouble()
		{
			return (DateTime.UtcNow - UnixTime).TotalSeconds;
		}

		private double _tsGameRequest;
		private double _deltaTime;
		private Assets.game.Timer _timerSend;

		/// <summary>
		/// Runs on _timerSend. The package flush happens before the send gate, so batching
		/// continues even while sending is blocked. A request starts only when the service is
		/// initialised, nothing is in flight and at least one second has passed since the last
		/// reply.
		/// </summary>
		private void Send()
		{
			
			// Gap between server send time and game request time as kept by SetTs; above TimeWait
			// the send timer is disposed and the connection error is shown instead of sending.
			_deltaTime = _tsServerSend - _tsGameRequest;
			if (_deltaTime > TimeWait) 
			{
				if (_timerSend != null)
					_timerSend.Dispose ();
				_networkChecker.ShowErrorConnection ();
				return;
			}

			if (_packageRequest.Count > 0)
			{
				CreatePackageServiceRequest (_packageRequest.ToList());
				_packageRequest.Clear ();
			}

			if(!isInited ||_isSending || GetUnixTimeDouble() - _tsLastSendRequest < 1)return;

			if (Requests.Count > 0)
			{

                ServiceRequestInstance requestInst = Requests [0];
                Requests.RemoveAt(0);
				_isSending = true;
                requestInst.Load(_tsGameRequest, _tsServerSend, GetUnixTimeDouble());
            }
		}

		public void SingleRequest(Request request, bool useRequestsCompression, double compensation = 0)
		{
			if (_packageRequest.Count > 0)
			{
				CreatePackageServiceRequest(_packageRequest.ToList());
				_packageRequest.Clear ();
			}
            // Without an explicit Url the path is built from the base URL, Uid, Auth and
            // RequestText: base B, uid 42, auth k and text save give B/42/k/save.
            string reqUrl;
            if (string.IsNullOrEmpty(request.Url))
            {
                reqUrl= _url + "/" + Uid + "/" + Auth + "/"  + request.RequestText;
            }
            else
            {
                reqUrl = request.Url;
            }

            var serviceRequest = new ServiceRequestInstance(
				compensation,
                GetUnixTimeDouble(),
                reqUrl,
                request.Value,
                useRequestsCompression,
                (ServiceRequestInstance requestInst, RawNode nodeComplete) =>
                {
                    SetTs(requestInst);
                    _isSending = false;
                    request.CompleteRequest(nodeComplete);
                },
                (ServiceRequestInstance requestInst, RawNode nodeError) =>
                {
                    SetTs(requestInst);
                    _isSending = false;

                    var chError = nodeError.GetString("error", string.Empty);
                    var textError = nodeError.GetString("text", string.Empty);

                    // Errors containing missing, or a failed connection, are retried by requeueing
                    // the same instance at the front; anything else goes to the caller.
                    if (!chError.Contains("missing") && textError != "connect")
                    {
                        request.ErrorRequest(nodeError);
                    }
                    else
                    {
                        Requests.Insert(0, requestInst);
                    }
                }
            );

            Requests.Add(serviceRequest);
            _pendingRequests[serviceRequest.Id.ToString()] = serviceRequest;
		}

		public void PackageRequest (Request request)
		{
			_packageRequest.Add (request);
		}

	    /// <summary>
	    /// delta is the previous gap between server send and game request time. With zero
	    /// compensation that gap is kept unchanged relative to this request's creation time.
	    /// Otherwise the time beyond the gap and the compensation counts as extra lag: gap 0, Ts
	    /// 100, now 103 and compensation 1 give tmpPing 2 and a new server send time of 102, so the
	    /// gap grows to 2. Negative lag is clamped, so the gap never shrinks here.
	    /// </summary>
	    private void SetTs(ServiceRequestInstance requestInst)
	    {
            double delta = _tsServerSend - _tsGameRequest;
	        _tsGameRequest = requestInst.Ts;
            double nowTime = GetUnixTimeDouble();

            _tsLastSendRequest = nowTime;
	        _tsServerSend = nowTime;
            

            if (requestInst.Compensation == 0)
	        {
                _tsServerSend = _tsGameRequest + delta;
            }
	        else
	        {

	            double tmpPing = _tsServerSend - _tsGameRequest - delta - requestInst.Compensation;
	            if (tmpPing < 0)
	            {
	                tmpPing = 0;
	            }
                
	            _tsServerSend = _tsGameRequest + delta + tmpPing;
	        }
	    }

		public void ReceiveResponse(string requestId, string response, string error)
		{
			if (!_pendingRequests.ContainsKey(requestId))
			{
				GameLogger.LogError("Request with id " + requestId + " was not found in pending requests");
				return;
			}

			ServiceRequestInstance requestInst = _pendingRequests[requestId];
			// A response that is not base64 is passed on as its UTF-8 bytes.
			byte[] bytes;
			try
			{
				bytes = Convert.FromBase64String(response);
			}
			catch (FormatException)
			{
				bytes = System.Text.Encoding.UTF8.GetBytes(response);
			}
			requestInst.ReceiveResponse(response, error, bytes);
		}


		/// <summary>
		/// Packs several requests into one POST to the package path, with compensation 1.0 and no
		/// compression. Every request gets the same whole reply node on success or failure, and
		/// retryable failures requeue the whole package.
		/// </summary>
		private void CreatePackageServiceRequest (List<Request> requests)
		{
			var str = RequestsToJson (requests);

            var variables = new Dictionary<string, object>();
			
		    variables.Add("requests", str);

		    var serviceRequest = new ServiceRequestInstance(1.0, GetUnixTimeDouble(),
		        _url + "/" + Uid + "/" + Auth + "/package",
		        variables, false,
		        (ServiceRequestInstance requestInst, RawNode nodeComplete) =>
		        {
		            SetTs(requestInst);
		            _isSending = false;
		            foreach (Request request in requests)
		            {
		                request.CompleteRequest(nodeComplete);
		            }
		        },
		        (ServiceRequestInstance requestInst, RawNode nodeError) =>
		        {
		            SetTs(requestInst);
		            _isSending = false;

		            string errorString = nodeError.GetString("error", string.Empty);
		            string textError = nodeError.GetString("text", string.Empty);
		            if (!errorString.Contains("missing") && textError != "connect")
		            {
		                foreach (Request request in requests)
		                {
		                    request.ErrorRequest(nodeError);
		                }
		            }
		            else
		            {
                        GameLogger.Log("error = missing or connect");
		                Requests.Insert(0, requestInst);
		            }

		        }
		        );

			Requests.Add (serviceRequest);
            _pendingRequests[serviceRequest.Id.ToString()] = serviceRequest;
		}

		/// <summary>
		/// Each request becomes an object with request and params keys; the JSON array text is sent
		/// as the single requests form field.
		/// </summary>
		private string RequestsToJson (IEnumerable<Request> requests)
		{
			var data = new List<object> ();

			foreach (var request in requests)
			{
				var tmpData = new Dictionary<string, object> ();
				tmpData.Add("request", request.RequestText);
				tmpData.Add("params", request.Value);

				data.Add (tmpData);
			}

			return fastJSON.JSON.Instance.ToJSON(data);
		}
	}
}
