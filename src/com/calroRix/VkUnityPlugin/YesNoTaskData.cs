/*
 * Plain holder for a yes/no prompt: the message text, a handler for each button and custom data.
 */
using System;

namespace com.calroRix.VkUnityPlugin
{
    public class YesNoTaskData
    {
        public Action OnYesButton { get; set; }
        public Action OnNoButton { get; set; }
        public string Message { get; set; }
        public object[] CustomData { get; set; }
    }
}
