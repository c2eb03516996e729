using System;
using UnityEngine;

namespace Assets.game.Components
{
    /// <summary>
    /// Watches the connection to the game server by loading its ping url every few seconds. A
    /// failed ping, or a call of ShowErrorConnection (the web service gives up), shows the
    /// connection-lost dialog once; a ping that gets through after that offers the restart.
    /// </summary>
    public class NetworkChecker : IDisposable
    {
        private const float PingPeriod = 10f;
        private const string DialogPrefab = "Common/Build/Prefabs/UI/UiConnectionLostView/UiConnectionLostView";

        private string _pingUrl;
        private Timer _timer;
        private WWW _ping;
        private GameObject _dialog;

        /// <summary>
        /// Without a ping url nothing is watched.
        /// </summary>
        public void Init(string pingUrl)
        {
            _pingUrl = pingUrl;
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            if (!string.IsNullOrEmpty(_pingUrl))
            {
                _timer = Timer.Create(PingPeriod, Ping, false);
            }
        }

        private void Ping()
        {
            if (_ping != null)
            {
                if (!_ping.isDone)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(_ping.error))
                {
                    ShowErrorConnection();
                }
                else if (_dialog != null)
                {
                    _dialog.SendMessage("ShowRestart");
                }
            }
            _ping = new WWW(_pingUrl);
        }

        public void ShowErrorConnection()
        {
            if (_dialog != null)
            {
                return;
            }
            _dialog = NGUITools.AddChild(UIRoot.list[0].gameObject, UnityEngine.Resources.Load<GameObject>(DialogPrefab));
            _dialog.SendMessage("InitView");
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }
            _timer = null;
            _ping = null;
        }
    }
}
