/*
 * Web resource whose downloaded body is JSON, optionally zlib-compressed, exposed as a RawNode
 * tree. Unpacking reads the body, runs it through a character-level JsonChecker, parses it with
 * fastJSON and wraps the result. Any request or parse error is stored instead as a node holding a
 * single "error" key, so callers test for that key rather than catch exceptions.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.logger;
using JsonCheckerTool;
using Ionic.Zlib;
using fastJSON;

namespace Assets.game.bundles
{
    public class JsonResource : WebResource
    {
        private readonly bool _useRequestsComression;

        public JsonResource(string baseUrl, RawNode rawNode, bool useRequestsCompression,
            repositories.Repositories repositories = null)
            : base(baseUrl, rawNode, repositories)
        {
            // The configuration node serves as RawNode until unpacking replaces it with the
            // downloaded data; the shorter constructor leaves it null until then.
            RawNode = rawNode;
            _useRequestsComression = useRequestsCompression;
        }

        public JsonResource(string baseUrl, bool useRequestsCompression = false)
            : base(baseUrl, null, null)
        {
            _useRequestsComression = useRequestsCompression;
        }

        public RawNode RawNode { get; private set; }

        /// <summary>
        /// Keys are paths split on '/', so "a/b" reads b inside a.
        /// </summary>
        public RawNode GetNode(string key)
        {
            return RawNode.GetNode(key, '/');
        }

        protected override bool UnpackingProcess()
        {
            if (!IsCanUnpackingProcess)
            {
                return false;
            }

            _bundleObject = new object();

            Dictionary<string, object> errorObject;
            string json;

            if (string.IsNullOrEmpty(_loader.WWW.error))
            {
                try
                {
                    if (_useRequestsComression)
                    {
                        var buffer = _loader.WWW.bytes;
                        json = ZlibStream.UncompressString(buffer);
                    }
                    else
                    {
                        json = _loader.WWW.text;
                    }

                    var jsonChecker = new JsonChecker();

                    // The checker sees every character and FinalCheck runs at the end; anything it
                    // throws lands in the catch below, like a parse failure.
                    foreach (var c in json)
                    {
                        jsonChecker.Check(c);
                    }
                    jsonChecker.FinalCheck();

                    var jsonObject = JSON.Instance.Parse(json);
                    RawNode = new RawNode(jsonObject);
                }
                catch (Exception e)
                {
                    GameLogger.LogError(_loader.Url+" : "+e.Message);
                    // The error node keeps the raw response text; for compressed responses this is
                    // the compressed body read as text.
                    errorObject = new Dictionary<string, object>{
                        {"error", _loader.WWW.text}
                    };
                    RawNode = new RawNode(errorObject);
                }
            }
            else
            {
                GameLogger.Log("Error: " + "request");
                errorObject = new Dictionary<string, object>{
                    {"error", _loader.WWW.error}
                    };
                RawNode = new RawNode(errorObject);
            }
            // Returns true after errors as well, so unpacking counts as done once the base check
            // passes.
            return true;
        }

        protected override void OnTryUnload()
        {
        }

        protected override void OnFinalUnload()
        {
            _bundleObject = null;
        }
    }
}
