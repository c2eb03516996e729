/*
 * Runs game chat on top of JabberChatClient. Init creates the client, wires its events, hashes the
 * service auth with MD5 and connects when a chat URL is configured. Each connect joins one fixed
 * global room, leaving a previously recorded room first. The first room join creates the chat
 * dialog; later joins clear it. Incoming messages are dropped for muted uids, masked for listed
 * bad words, stored, and added to the dialog. The latest message from another user is kept for the
 * timer callback, which forwards it and clears it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using Assets.game;
using Assets.game.Components.SocialAuth;
using Assets.game.stateManager;
using Assets.game.views.JabberChat;
using assets.framework.models.resources.resources;
using System.Text;

namespace Assets.Jabber
{
    public class JabberChatManager : MonoBehaviour
    {
        private StateManager _stateManager;

        /// <summary>
        /// Becomes true only after a room join and false on disconnect; it gates Send and is what
        /// IsConnected returns.
        /// </summary>
        private bool _inited;

        public bool IsConnected
        {
            get { return _inited; }
        }
        private ISocialInfo _userInfo;
        private IResource _rating;

        private List<JabberChatClientMessage> _messages;

        public UiJabberChatDialog Dialog { get; private set; }

        /// <summary>
        /// Receives text of the form "[name] :text", built from a message by another user.
        /// </summary>
        public Action<string> OnMessageTimeRecieved;

        private string _currentChatMessage;

        private Timer _chatButtonTimer;

        List<string> _muteUids;

        public void DestroyClient()
        {
            if (Jc != null)
            {
                Jc.RoomConnected -= OnRoomConnected;
                Jc.RoomMessageReceived -= OnRoomMessageReceived;

                Jc.Destroy();
            }
        }

        /// <summary>
        /// Timer callback: forwards only the newest message received since the last call, if there
        /// is one, then clears it.
        /// </summary>
        private void OnDelayUpdateMessage()
        {
            if (OnMessageTimeRecieved != null && !string.IsNullOrEmpty(_currentChatMessage))
            {
                OnMessageTimeRecieved(_currentChatMessage);
            }

            _currentChatMessage = string.Empty;
        }

        /// <summary>
        /// The client and its handlers must exist before Connect runs, because the native callbacks
        /// can fire from then on.
        /// </summary>
        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            Jc = new JabberChatClient();

            _selfUID = _stateManager.Service.Uid;
            _selfAuth = _stateManager.Service.Auth;

            Jc.RoomConnected += OnRoomConnected;
            Jc.Connected += OnConnected;
            Jc.Disconnected += OnDisconnected;
            Jc.RoomDisconnected += RoomDisconnected;
            Jc.RoomMessageReceived += OnRoomMessageReceived;

            _roomGlobalId = "totemrush_room";

            _userInfo = _stateManager.Player.SocialConnect.SocialInfo;
            _rating = _stateManager.Player.StaticResources["pvp"];

            _messages = new List<JabberChatClientMessage>();

            _chatButtonTimer = Timer.Create(15, OnDelayUpdateMessage, false);
            _muteUids = new List<string>();

            Connect();
        }

        /// <summary>
        /// If a room is still recorded, it is left before the global room is joined again after a
        /// reconnect.
        /// </summary>
        void OnConnected()
        {
            if (!string.IsNullOrEmpty(_roomConnected))
            {
                Jc.RoomLeave(_roomGlobalId);
            }

            Jc.RoomJoin(_roomGlobalId);
        }

        void OnDisconnected()
        {
            _inited = false;
        }

        /// <summary>
        /// Relies on OnRoomConnected having created Dialog. Own messages still go to the list and
        /// the dialog but do not become the timer text.
        /// </summary>
        void OnRoomMessageReceived(JabberChatClientMessage message)
        {
            if (_muteUids.Contains(message.Uid))
            {
                return;
            }

            message.Text = ReplaceBadLanguages(message.Text);

            if (message.Uid != _stateManager.Service.Uid)
            {
                _currentChatMessage = "[" + message.UserName + "] :" + message.Text;
            }

            _messages.Add(message);

            Dialog.AddItem(message);
        }

        /// <summary>
        /// If JabberUrl is empty the method returns without connecting, so _inited stays false and
        /// Send does nothing.
        /// </summary>
        private void Connect()
        {
            string auth = GetJabberAuth();

            if (string.IsNullOrEmpty(_stateManager.Config.JabberUrl))
                return;

            Jc.SetupAndStart(_selfUID, _userInfo.Name, auth, _stateManager.Config.JabberUrl, _stateManager.Config.JabberPort);

        }

        void RoomDisconnected(string roomId)
        {
            _roomConnected = string.Empty;
        }

        void OnRoomConnected(string roomId)
        {
            if (Dialog == null)
            {
                InitChatDialog();
            }
            else
            {
                Dialog.ClearItems();
            }

            // Stored in short form, so it can be passed straight back to RoomLeave.
            _roomConnected = Jc.getSimpleRoomName(roomId);

            _inited = true;
        }

        public void Disconnect()
        {

        }

        private string _selfUID;


        private string _selfAuth;

        public JabberChatClient Jc { get; private set; }

        private string _roomGlobalId;

        private string _roomConnected;

        public void Send(string text)
        {
            if (!_inited) return;
            // The amount of the "pvp" static resource is sent as the message rating.
            Jc.SendPublicMessage(_roomGlobalId, text, _rating.Amount);
        }

        private void InitChatDialog()
        {
            GameObject go = _stateManager.Display.AddChild(_stateManager.Display.Root, "UiJabberChatDialog");

            Dialog = go.GetComponent<UiJabberChatDialog>();

            Dialog.OnSendAction += Send;

            _stateManager.Display.InitJabberDialog();
        }

        private string GetJabberAuth()
        {
            String encodeStr;
            using (MD5 md5Hash = MD5.Create())
            {
                encodeStr = GetMd5Hash(md5Hash, _selfAuth);
            }
            return encodeStr; ;
        }

        /// <summary>
        /// Hex-encodes the 16-byte digest as 32 lowercase characters; byte 0x0A becomes "0a".
        /// </summary>
        static string GetMd5Hash(MD5 md5Hash, string input)
        {

            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Duplicate uids may be added; there is no way to unmute.
        /// </summary>
        public void MuteUser(string messageUid)
        {
            if (string.IsNullOrEmpty(messageUid))
            {
                return;
            }

            _muteUids.Add(messageUid);
        }

        /// <summary>
        /// Each listed word is matched against the lowercased text and replaced by as many
        /// asterisks as it has characters. Star positions are then copied onto the original-case
        /// text. Example: "Hi BAD" with the word "bad" gives "hi ***", so the result is "Hi ***".
        /// </summary>
        private string ReplaceBadLanguages(string message)
        {
            StringBuilder badFilter = new StringBuilder(message);

            string lower = message.ToLower();

            foreach (string ruBadWord in _stateManager.Views.BadLanguages.Russian)
            {
                string newstr = new string('*', ruBadWord.Length);
                lower = lower.Replace(ruBadWord, newstr);
            }

            foreach (string engBadWord in _stateManager.Views.BadLanguages.English)
            {
                string newstr = new string('*', engBadWord.Length);
                lower = lower.Replace(engBadWord, newstr);
            }

            foreach (string frBadWord in _stateManager.Views.BadLanguages.French)
            {
                string newstr = new string('*', frBadWord.Length);
                lower = lower.Replace(frBadWord, newstr);
            }

            for (int i = 0; i < lower.Length; i++)
            {
                char letter = lower[i];
                if (letter == '*')
                {
                    badFilter[i] = '*';
                }
            }

            return badFilter.ToString();
        }

        void OnDestroy()
        {
            if (Dialog != null)
            {
                Dialog.DoDestroy(true);
            }

            DestroyClient();
        }

    }
}
