/*
 * Describes one call to the service: a request name, an optional url, a parameter dictionary and
 * two optional callbacks. The service finishes the request through CompleteRequest or
 * ErrorRequest, which invoke the matching callback if one was supplied and do nothing otherwise.
 * PackageValue and RawValue reshape the parameters for sending.
 */
namespace assets.framework.service
{
    using System;
    using assets.framework.core.repositories;
    using System.Collections.Generic;

    public class Request
    {
        readonly Action<RawNode> _complete;

        readonly Action<RawNode> _error;

        public Request(string requestText, string url, Dictionary<string, object> value, 
            Action<RawNode> complete = null, Action<RawNode> error = null)
        {
            _complete = complete;
            _error = error;

            RequestText = requestText;
            Value = value;
            Url = url;
        }

        /// <summary>
        /// Same as the first constructor, but with Url set to string.Empty.
        /// </summary>
        public Request(string requestText, Dictionary<string, object> value,
            Action<RawNode> complete = null, Action<RawNode> error = null)
        {
            _complete = complete;
            _error = error;

            RequestText = requestText;
            Value = value;
            Url = string.Empty;
        }

        public string RequestText { get; private set; }

        public string Url { get; private set; }

        public Dictionary<string, object> Value { get; private set; }

        public void ErrorRequest(RawNode errorNode)
        {
            if (_error != null) _error(errorNode);
        }

        public void CompleteRequest(RawNode completeNode)
        {
            if (_complete != null) _complete(completeNode);
        }

        public Dictionary<string, object> PackageValue()
        {
            // The request name goes under "id", and each parameter is added beside it. A parameter
            // also named "id" makes Dictionary.Add throw ArgumentException, and a null Value
            // yields just {"id": name}.
            var package = new Dictionary<string, object>{
                {"id", RequestText},
            };

            if (Value != null)
            {
                foreach (var value in Value)
                {
                    package.Add(value.Key, value.Value);
                }
            }

            return package;
        }

        public Dictionary<string, object> RawValue()
        {
            // Returns null, not an empty dictionary, when Value is null.
            Dictionary<string, object> value = null;

            if (Value != null)
            {
                value = new Dictionary<string, object>();
                foreach (var key in Value.Keys)
                {
                    value["key"] = key;
                    value["value"] = Value[key];
                }
            }

            return value;
        }
    }
}
