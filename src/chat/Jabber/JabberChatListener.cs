/*
 * Relays plugin callbacks into C# delegates. Each public handler logs, then calls its delegate if
 * one is set. JabberChatClient finds this component by its GameObject name, "JabberChatListener",
 * and adds its handlers to these fields.
 */
using System;
using UnityEngine;
using Assets.game.logger;

namespace assets.chat.Jabber
{
    public class JabberChatListener : MonoBehaviour
    {
        /// <summary>
        /// Plain public delegate fields, so outside code can use += but can also assign directly,
        /// which would replace every earlier subscriber.
        /// </summary>
        public Action OnDisconnect;
        public Action OnConnect;
        public Action<string> OnRoomJoined;
        public Action<string> OnRoomLeft;
        public Action<string> OnRoomMessageReceived;

        public void OnJabberChatDisconnect()
        {
            GameLogger.Log("OnJabberChatDisconnect!!!!!!!!");

            if (OnDisconnect != null)
                OnDisconnect();
        }

        public void OnJabberChatConnect()
        {
            GameLogger.Log("OnJabberChatConnect!!!!!!!!");

            if (OnConnect != null)
                OnConnect();
        }

        public void OnJabberChatRoomJoined(string roomId)
        {
            GameLogger.Log("OnJabberChatRoomJoined!!!!!!!!");

            if (OnRoomJoined != null)
                OnRoomJoined(roomId);
        }

        public void OnJabberChatRoomLeft(string roomId)
        {
            GameLogger.Log("OnJabberChatRoomLeft!!!!!!!!");

            if (OnRoomLeft != null)
                OnRoomLeft(roomId);
        }

        public void OnJabberChatRoomMessageReceived(string message)
        {
            GameLogger.Log("OnJabberChatRoomMessageReceived!!!!!!!!" + message);

            if (OnRoomMessageReceived != null)
                OnRoomMessageReceived(message);
        }

        void OnDestroy()
        {

        }
    }
}
