using Assets.game.stateManager;
using Notifications;

namespace Assets.game.Components.IosNotifications
{
    /// <summary>
    /// Registers the device for push notifications and hands the device token to the player's
    /// social data, which sends it to the server.
    /// </summary>
    public class IosNotificationsManager
    {
        private static IosNotificationsManager _instance;

        private StateManager _stateManager;

        public static IosNotificationsManager Instance
        {
            get { return _instance ?? (_instance = new IosNotificationsManager()); }
        }

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            PushNotifications.Register(OnDeviceToken);
        }

        private void OnDeviceToken(string token)
        {
            _stateManager.Player.SocialConnect.SetToken(token);
        }
    }
}
