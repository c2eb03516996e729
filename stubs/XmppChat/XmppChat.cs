// Stands in for the Android chat plug-in, the Java class ru.prisanex.fog.XmppChat that the game reaches through
// AndroidJavaClass: an XMPP client with group rooms. There is no chat server: the rooms live in this process and it
// connects to nothing. Each call answers the game's listener object "JabberChatListener" through
// UnityPlayer.UnitySendMessage, on a later frame:
//   _SetupAndConnect(user, password, server, port)  OnJabberChatConnect when server is this machine (127.0.0.1 or
//                                                   localhost), else OnJabberChatDisconnect
//   _JoinRoom(room) / _LeaveRoom(room)              OnJabberChatRoomJoined(room) / OnJabberChatRoomLeft(room)
//   _Disconnect()                                   OnJabberChatDisconnect
//   _SendDataMessage(room, payload)                 OnJabberChatRoomMessageReceived to every member of the room, the
//                                                   sender too: {"room_id": room, "rating": the payload's rating,
//                                                   "message": the payload as a JSON string}
// The room's other writers come from data/chat.json: per room name (the part of the room before '@'), "messages" of
// {"uid", "after", "text"}, each written "after" seconds from the join and again every "every" seconds while the room
// is joined; a writer's name and rating are those of data/players/<uid>.json (social/name, static_resources/pvp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

namespace XmppChat
{
    [AndroidJavaStandIn("ru.prisanex.fog.XmppChat")]
    public static class XmppChat
    {
        const string Listener = "JabberChatListener";

        static readonly HashSet<string> rooms = new HashSet<string>();
        static bool connected;
        static int session;

        static XmppChat()
        {
            ResetHooks.Add(() =>
            {
                rooms.Clear();
                connected = false;
                session++;
            });
        }

        public static void _SetupAndConnect(string user, string password, string server, int port)
        {
            session++;
            rooms.Clear();
            connected = server == "127.0.0.1" || server == "localhost";
            Debug.Log("chat stand-in: " + user + (connected ? " connected to " : " cannot reach ") + server + ":" + port);
            UnityPlayer.UnitySendMessage(Listener, connected ? "OnJabberChatConnect" : "OnJabberChatDisconnect", string.Empty);
        }

        public static void _JoinRoom(string room)
        {
            if (!connected || !rooms.Add(room))
            {
                return;
            }

            UnityPlayer.UnitySendMessage(Listener, "OnJabberChatRoomJoined", room);
            JsonNode script = Data("chat.json")?[room.Split('@')[0]];
            foreach (JsonNode line in script?["messages"]?.AsArray() ?? new JsonArray())
            {
                Write(session, room, (string)line["uid"], (string)line["text"], (float)line["after"], (float?)script["every"] ?? 0f);
            }
        }

        public static void _LeaveRoom(string room)
        {
            if (rooms.Remove(room))
            {
                UnityPlayer.UnitySendMessage(Listener, "OnJabberChatRoomLeft", room);
            }
        }

        public static void _Disconnect()
        {
            session++;
            rooms.Clear();
            connected = false;
            UnityPlayer.UnitySendMessage(Listener, "OnJabberChatDisconnect", string.Empty);
        }

        public static void _SendDataMessage(string room, string payload)
        {
            if (rooms.Contains(room))
            {
                Deliver(room, payload, (int?)JsonNode.Parse(payload)["rating"] ?? 0);
            }
        }

        // Another writer's message after the given seconds, then every "every" seconds while the room stays joined.
        static void Write(int since, string room, string uid, string text, float after, float every)
        {
            UnityPlayer.Later(after, () =>
            {
                if (since != session || !rooms.Contains(room))
                {
                    return;
                }

                JsonNode player = Data("players/" + uid + ".json");
                int rating = (int?)player?["static_resources"]?["pvp"]?["amount"] ?? 0;
                var payload = new JsonObject
                {
                    ["uid"] = uid,
                    ["user"] = (string)player?["social"]?["name"] ?? string.Empty,
                    ["text"] = text,
                    ["rating"] = rating,
                    ["ts"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
                };
                Deliver(room, payload.ToJsonString(), rating);
                if (every > 0f)
                {
                    Write(since, room, uid, text, every, every);
                }
            });
        }

        // The room's members are the one player of this process.
        static void Deliver(string room, string payload, int rating)
        {
            var message = new JsonObject { ["room_id"] = room, ["rating"] = rating, ["message"] = payload };
            UnityPlayer.UnitySendMessage(Listener, "OnJabberChatRoomMessageReceived", message.ToJsonString());
        }

        static JsonNode Data(string file)
        {
            string path = Path.Combine(Path.GetDirectoryName(Application.dataPath), "data", file);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }
    }
}
