/*
 * Answers requests locally. SingleRequest completes with the node found under the request's path
 * in the RawNode given at construction, and PackageRequest logs the request as JSON and completes
 * with a result of "ok". Either callback runs before the method returns, and this class never
 * invokes the error callback.
 */
namespace assets.framework.service
{
    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using Assets.game.Components;
    using Assets.game.logger;
    using System.Collections.Generic;

    public class MockService : IService
    {
        readonly RawNode _rawNode;

        public MockService(RawNode rawNode)
        {
            _rawNode = rawNode;
        }

        public string BattleLoginUrl { get; private set; }

        public string LoginUrl { get; private set; }

        public string Uid { get; private set; }

        public string Auth { get; private set; }

        public void SetNetworkChecker(NetworkChecker networkChecker)
        {
        }

        public void SetAuth(string uid, string auth) {
            Uid = uid;
            Auth = auth;
        }

        public void SingleRequest(Request request, bool useRequestsCompression, double compensation = 0)
        {
            var requestText = request.RequestText;
            // Drops any query string before the lookup, so "user/get?id=5" reads the node at
            // "user/get", with '/' passed as the path separator.
            if (requestText.IndexOf("?") != -1)
            {
                requestText = requestText.Substring(0, requestText.IndexOf("?"));
            }
            request.CompleteRequest(_rawNode.GetNode(requestText, '/'));
        }

        public void PackageRequest(Request request)
        {
            var requests = new List<Request>();
            requests.Add(request);
            // Logs the request wrapped in a one-element list, the same shape RequestsToJson
            // produces for a batch.
            GameLogger.Log(RequestsToJson(requests));

            var responseDict = new Dictionary<string, object>();
            responseDict.Add("result", "ok");
            request.CompleteRequest(new RawNode(responseDict));
        }

        public void ReceiveResponse(string requestId, string response, string error)
        {
        }

        /// <summary>
        /// Each request becomes an object with "request" set to its text and "params" set to its
        /// Value, serialized by fastJSON.
        /// </summary>
        string RequestsToJson(IEnumerable<Request> requests)
        {
            var requestsList = new List<Dictionary<string, object>>();
            foreach (var request in requests)
            {
                var requestObj = new Dictionary<string, object> {
                {
                    "request", request.RequestText
                },
                {
                    "params", request.Value
                }
            };
                requestsList.Add(requestObj);
            }

            return fastJSON.JSON.Instance.ToJSON(requestsList);
        }
    }
}
