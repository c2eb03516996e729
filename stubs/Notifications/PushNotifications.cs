// Stands in for the device's push-notification plug-in: registering asks the platform for a
// device token. There is no push service here, so no token ever arrives.
using System;

namespace Notifications
{
    public static class PushNotifications
    {
        public static void Register(Action<string> onDeviceToken)
        {
        }
    }
}
