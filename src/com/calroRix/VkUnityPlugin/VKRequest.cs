/*
 * Serializable holder for one request's state: url, response or error, attempt count, callback and
 * extra data.
 */
using System;
using UnityEngine;

namespace com.calroRix.VkUnityPlugin
{
    [Serializable]
    public class VKRequest
    {
        public string response;
        public Error error;
        public int attempt;
        public Action<VKRequest> CallBackFunction;
        public object[] data;
        public bool needsToBeeConfirmed;
        private string _url = string.Empty;
        public string url
        {
            get { return _url; }
            set
            {
                _url = value;
                // Setting url always resets fullurl to empty.
                fullurl = string.Empty;
            }
        }

        public string fullurl = string.Empty;
    }

}
