// Stands in for the VK plug-in's VKShare (com.calroRix.VkUnityPlugin): a wall post, sent as a
// wall.post call through VkApi.
using System;
using System.Collections.Generic;

namespace com.calroRix.VkUnityPlugin
{
    /// <summary>
    /// Posts through VkApi's wall.post; linkTitle and ownerId are dropped, and without owner_id the
    /// VK API posts on the current user's wall.
    /// </summary>
    public class VKShare
    {
        private readonly Action<VKRequest> _callback;
        private readonly string _message;
        private readonly string _link;
        private string _photoId;

        public VKShare(Action<VKRequest> callback, string message, string link, string linkTitle, int ownerId)
        {
            _callback = callback;
            _message = message;
            _link = link;
        }

        public void SetPhotoId(string photoId)
        {
            _photoId = photoId;
        }

        public void Share()
        {
            var attachments = new List<string>();
            if (!string.IsNullOrEmpty(_photoId))
            {
                attachments.Add(_photoId);
            }
            if (!string.IsNullOrEmpty(_link))
            {
                attachments.Add(_link);
            }

            var url = "wall.post?message=" + Uri.EscapeDataString(_message ?? string.Empty);
            if (attachments.Count > 0)
            {
                url += "&attachments=" + Uri.EscapeDataString(string.Join(",", attachments));
            }

            VkApi.VkApiInstance.Call(new VKRequest { url = url, CallBackFunction = _callback });
        }
    }
}
