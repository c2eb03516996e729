/*
 * Wraps a native XMPP chat plugin reached through AndroidJavaClass static calls, and models the
 * chat messages it carries. Setup finds or creates a listener GameObject and subscribes to its
 * callbacks, then Connect starts the native login, so Setup must run first. Requests go out
 * through the static helpers. Results come back later through the listener and are turned into
 * this class's events, with full room ids shortened to plain names. JabberChatClientMessage builds
 * the JSON payload for outgoing messages and parses the nested JSON envelope of incoming ones.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using assets.framework.models.time;
using Assets.game.logger;
using assets.framework.core.repositories;
using assets.chat.Jabber;
using fastJSON;

namespace Assets.Jabber
{
    public class JabberChatClient
    {
        private string _userName;
        private string _uid;
        private string _server;
        private string _password;
        private int _port;

        private JabberChatListener _listener;
        /// <summary>
        /// Static, so it is shared by every client. Connect, join and leave each create it again,
        /// while send and disconnect reuse the last one, so those two need one of the others to
        /// have run first.
        /// </summary>
        private static AndroidJavaClass chatClass;
        /// <summary>
        /// Keyed by the full room id the listener reports. It is set to true on join and false on
        /// leave; entries are never removed.
        /// </summary>
        private Dictionary<string, bool> _roomsConnected = new Dictionary<string, bool>();

        public event Action<JabberChatClientMessage> RoomMessageReceived;
        public event Action<string> RoomConnected;
        public event Action<string> RoomDisconnected;
        public event Action Connected;
        public event Action Disconnected;
        /// <summary>
        /// Changed only by the listener's connect and disconnect callbacks, not when a request is
        /// sent.
        /// </summary>
        public bool IsConnect { get; private set; }

        private static void _JabberChatConnect(string userName, string password, string server, int port)
        {
            GameLogger.Log("JabberChatClient _JabberChatConnect");
            chatClass = new AndroidJavaClass("ru.prisanex.fog.XmppChat");
            chatClass.CallStatic("_SetupAndConnect", userName, password, server, port);
        }

        private static void _JabberChatRoomJoin(string roomId)
        {
            GameLogger.Log("JabberChatClient _JabberChatRoomJoin");
            chatClass = new AndroidJavaClass("ru.prisanex.fog.XmppChat");
            chatClass.CallStatic("_JoinRoom", roomId);
        }

        private static void _JabberChatRoomLeave(string roomId)
        {
            GameLogger.Log("JabberChatClient _JabberChatRoomLeave");
            chatClass = new AndroidJavaClass("ru.prisanex.fog.XmppChat");
            chatClass.CallStatic("_LeaveRoom", roomId);
        }

        private static void _JabberChatSendMessage(string roomId, string msg)
        {
            GameLogger.Log("JabberChatClient _JabberChatSendMessage");
            chatClass.CallStatic("_SendDataMessage", roomId, msg);
        }

        static private void _JabberChatDisconnect()
        {
            chatClass.CallStatic("_Disconnect");
        }

        /// <summary>
        /// A listener that already exists under the fixed name is reused, so clients share one
        /// listener, and each Setup call adds this client's handlers to it once more.
        /// </summary>
        private void Setup(string uid, string userName, string password, string server, int port)
        {
            _userName = userName;
            _server = server;
            _password = password;
            _port = port;
            _uid = uid;

            GameObject listener = GameObject.Find("JabberChatListener");
            if (listener == null)
                listener = new GameObject();

            listener.name = "JabberChatListener";
            _listener = listener.GetComponent<JabberChatListener>();
            if (_listener == null)
                _listener = listener.AddComponent<JabberChatListener>();

            _listener.OnRoomMessageReceived += OnRoomMessage;
            _listener.OnConnect += OnConnected;
            _listener.OnDisconnect += OnDisconnect;
            _listener.OnRoomJoined += OnRoomJoined;
            _listener.OnRoomLeft += OnRoomLeft;
        }

        public void SetUserName(string userName)
        {
            _userName = userName;
        }

        /// <summary>
        /// Logs in with _uid as the account name; _userName only ends up in the JSON of outgoing
        /// messages.
        /// </summary>
        private void Connect()
        {
            GameLogger.Log("JabberChatClient Connect");
            _JabberChatConnect(_uid, _password, _server, _port);
        }

        private void OnDisconnect()
        {
            IsConnect = false;
            if (Disconnected != null) Disconnected();
        }

        private void OnConnected()
        {
            IsConnect = true;
            if (Connected != null) Connected();
        }

        /// <summary>
        /// roomId arrives in full form and is stored that way, but subscribers get the short name.
        /// </summary>
        private void OnRoomLeft(string roomId)
        {
            _roomsConnected[roomId] = false;

            if (RoomDisconnected != null)
                RoomDisconnected(getSimpleRoomName(roomId));
        }

        private void OnRoomJoined(string roomId)
        {
            _roomsConnected[roomId] = true;

            if (RoomConnected != null)
                RoomConnected(getSimpleRoomName(roomId));
        }

        private void OnRoomMessage(string message)
        {
            if (RoomMessageReceived != null)
                RoomMessageReceived(new JabberChatClientMessage(message));
        }

        public bool IsRoomJoined(string roomId)
        {
            // Accepts the short or full room name; a room that has never been joined or left reports false.
            bool joined;
            return _roomsConnected.TryGetValue(getFullRoomName(getSimpleRoomName(roomId)), out joined) && joined;
        }

        /// <summary>
        /// Only sends the native request; IsConnect stays true until the listener reports the
        /// disconnect.
        /// </summary>
        public void Disconnect()
        {
            _JabberChatDisconnect();
        }

        /// <summary>
        /// Unhooks from the shared listener so it stops calling into this client; the native
        /// session is left as it is.
        /// </summary>
        public void Destroy()
        {
            if (_listener != null)
            {
                _listener.OnRoomMessageReceived -= OnRoomMessage;
                _listener.OnConnect -= OnConnected;
                _listener.OnDisconnect -= OnDisconnect;
                _listener.OnRoomJoined -= OnRoomJoined;
                _listener.OnRoomLeft -= OnRoomLeft;
            }

            _listener = null;
        }

        /// <summary>
        /// roomId is the short name. Rating travels inside the message JSON, while the room goes to
        /// the native call as a separate argument.
        /// </summary>
        public void SendPublicMessage(string roomId, string text, int rating)
        {
            JabberChatClientMessage message = new JabberChatClientMessage(getFullRoomName(roomId), _uid, _userName, text, rating);

            SendMessage(message);
        }

        private void SendMessage(JabberChatClientMessage message)
        {
            _JabberChatSendMessage(message.RoomId, message.Message);
        }

        /// <summary>
        /// Setup must come before Connect so the listener handlers are in place before the native
        /// side can report back.
        /// </summary>
        public void SetupAndStart(string uid, string username, string auth, string server, int port)
        {
            Setup(uid, username, auth, server, port);

            Connect();
        }

        public string getFullRoomName(string roomId)
        {
            return roomId + "@conference." + _server;
        }

        /// <summary>
        /// Strips every occurrence of the suffix, so a name that is already short comes back
        /// unchanged and either form can be passed in.
        /// </summary>
        public string getSimpleRoomName(string roomFullId)
        {
            return roomFullId.Replace("@conference." + _server, string.Empty);
        }

        /// <summary>
        /// The room counts as joined only once the listener reports it through OnRoomJoined.
        /// </summary>
        public void RoomJoin(string roomId)
        {
            //MUC
            string fullRoomId = getFullRoomName(roomId);
            _JabberChatRoomJoin(fullRoomId);
        }

        public void RoomLeave(string roomId)
        {
            string fullRoomId = getFullRoomName(roomId);
            _JabberChatRoomLeave(fullRoomId);
        }
    }
    
    public class JabberChatClientMessage
    {
        /// <summary>
        /// Builds an outgoing message. Message is the JSON with keys uid, user, text, rating and
        /// ts; RoomId is kept on the object but is not part of the JSON.
        /// </summary>
        public JabberChatClientMessage(string roomId, string uid, string userName, string text, int rating)
        {
            Uid = uid;
            UserName = userName;
            Text = text;
            Rating = rating;
            RoomId = roomId;

            // Timestamp is the Unix time from TimeValue, stored as a string.
            Ts = TimeValue.GetUnixTime().ToString();

            Dictionary<string, object> node = new Dictionary<string, object>();

            node["uid"] = Uid;
            node["user"] = UserName;
            node["text"] = Text;
            node["rating"] = Rating;
            node["ts"] = Ts;

            Message = JSON.Instance.ToJSON(node);
        }

        /// <summary>
        /// Parses an incoming envelope whose "message" field is itself a JSON string, so it is
        /// parsed twice. Rating is read from the outer envelope, not from the inner message.
        /// </summary>
        public JabberChatClientMessage(string message)
        {
            Message = message;
            // If any parse step throws, Text is set to empty. Fields already read keep their
            // values, and the rest stay null or 0.
            try
            {
                RawNode rootNode = new RawNode(JSON.Instance.Parse(Message));
                RoomId = rootNode.GetString("room_id", string.Empty);
                string msg = rootNode.GetString("message", string.Empty);
                RawNode messageNode = new RawNode(JSON.Instance.Parse(msg));
                Uid = messageNode.GetString("uid", string.Empty);
                UserName = messageNode.GetString("user", string.Empty);
                Text = messageNode.GetString("text", string.Empty);
                Rating = rootNode.GetInt("rating", 0);
                Ts = messageNode.GetString("ts", string.Empty);
            }
            catch (Exception) { Text = string.Empty; }
        }

        public string Uid { get; private set; }
        public string UserName { get; private set; }
        /// <summary>
        /// Publicly settable so receivers can swap in a filtered text.
        /// </summary>
        public string Text { get; set; }
        public string RoomId { get; private set; }
        public string Ts { get; private set; }
        public int Rating { get; private set; }
        public string Message { get; private set; }
    }
}
