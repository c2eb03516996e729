// Stands in for the game's server: a plain HTTP server on 127.0.0.1 that serves the reference data and
// answers the client's calls, built from the files of data/:
//   GET  /references/references_pack.json      the index: {"references": "references.pack"}
//   GET  /references/references.pack           every data/references/<key>.json joined into one object under
//                                              its key, zlib-compressed; "{server}" in them becomes this
//                                              server's address
//   GET  /login/<device id>                    the sign-in: {"uid", "auth"}, one account per device id
//   POST /login/<uid>/<auth>                   the social bind of a network's account ("social", "social_uid",
//                                              "method": get, bind or unbind), see SocialLogin
//   GET  /ping                                 the connection check
//   GET  /bundles/<url>                        an asset bundle: the files under data/bundles/<url>/ (prefabs in the
//                                              format of src/Resources, at their paths there) as a zip archive; 404
//                                              for a bundle that data/bundles/ does not have
//   POST /<uid>/<auth>/<request>               the player's calls: "get" answers {"player": the player's state,
//                                              "time": now}, "init" the ratings' top lists (Tops), "get_friends_social"
//                                              the saved social data of the known players asked for (by uid or
//                                              by a network id bound to them), "package"
//                                              takes the command list of its "requests" field and answers {},
//                                              "get_friend" (an opponent for PvP) answers the player of its "friend"
//                                              field, else the next of the other players with a city and resources
//                                              in turn (Opponent), or {"result": "empty"} while there is none,
//                                              "init_pvp" answers {}, and
//                                              "get_friend_map" (a visit) answers {"builder_maps": the city of
//                                              the player of its "friend" field}, or {"result": "empty"} when
//                                              that player has none
// Every account starts from the player file of data/ (PlayerFile: the setting GAME_PLAYER_FILE, else player.json;
// returning_player.json is a player past the tutorials) and is kept in memory; of the commands, only the client's own
// saved data ("save_client_data", "save_social") changes the state that "get" gives back: the server holds no game rules.
// The other players (opponents, friends, writers in the chat) are data/players/<uid>.json, each a player's state as
// the player files are, with its "social" name (and the network ids bound to it); they sign in nowhere.
// Log is told of each call with its parameters, and of each command of a package with its parameters.
// The calls that the client sends with compression on are answered zlib-compressed, the others as JSON.
// The port comes from the setting GAME_SERVER_PORT (0 or unset: a free port).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public sealed class GameServerStandIn : IDisposable
    {
        // The calls that the client sends with compression on (AppInitialization's "get", Ratings' "init",
        // AllUsers' "get_friends_social", FindFriendController's "get_friend", UiGetFriendViewButton's "get_friend_map").
        static readonly HashSet<string> CompressedRequests = new HashSet<string> { "get", "init", "get_friends_social", "get_friend", "get_friend_map" };

        sealed class Account
        {
            public string Uid;
            public string Auth;
            public JsonObject Player;
            public int Opponents;
        }

        readonly object gate = new object();
        readonly string dataFolder;
        readonly Dictionary<string, Account> accountsByDevice = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> accountsByUid = new Dictionary<string, Account>();
        readonly List<KeyValuePair<string, string>> commands = new List<KeyValuePair<string, string>>();
        readonly HttpListener listener = new HttpListener();
        byte[] referencesPack;
        string newPlayer;

        /// <summary>
        /// dataFolder: the folder holding references/ and player.json (default: data/ beside src/).
        /// port: -1 takes the setting GAME_SERVER_PORT; 0 picks a free port.
        /// </summary>
        public GameServerStandIn(string dataFolder = null, int port = -1)
        {
            this.dataFolder = dataFolder ?? Path.Combine(Path.GetDirectoryName(UnityEngine.Application.dataPath), "data");
            if (port < 0)
            {
                int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out port);
            }

            Port = port > 0 ? port : FreePort();
        }

        public int Port { get; private set; }

        /// <summary>
        /// The file of the data folder that new accounts start from; set before Start.
        /// </summary>
        public string PlayerFile { get; set; } = Environment.GetEnvironmentVariable("GAME_PLAYER_FILE") is string file && file.Length > 0 ? file : "player.json";

        /// <summary>
        /// Told of each call answered, in a few words (called on the server's thread).
        /// </summary>
        public Action<string> Log { get; set; }

        /// <summary>
        /// http://127.0.0.1:port, without a closing slash.
        /// </summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public string ReferencesUrl
        {
            get { return Url + "/references/"; }
        }

        public string LoginUrl
        {
            get { return Url + "/login/"; }
        }

        /// <summary>
        /// The commands received so far, in order: the command's name and its parameters as JSON.
        /// </summary>
        public List<KeyValuePair<string, string>> Commands
        {
            get { lock (gate) return commands.ToList(); }
        }

        /// <summary>
        /// The state of the player with this uid as "get" gives it now, or null.
        /// </summary>
        public string PlayerState(string uid)
        {
            lock (gate)
            {
                Account account;
                return accountsByUid.TryGetValue(uid, out account) ? account.Player.ToJsonString() : null;
            }
        }

        public void Start()
        {
            referencesPack = BuildReferencesPack();
            newPlayer = File.ReadAllText(Path.Combine(dataFolder, PlayerFile));
            JsonNode.Parse(newPlayer);
            string players = Path.Combine(dataFolder, "players");
            foreach (string file in Directory.Exists(players) ? Directory.GetFiles(players, "*.json") : new string[0])
            {
                string uid = Path.GetFileNameWithoutExtension(file);
                accountsByUid[uid] = new Account { Uid = uid, Player = JsonNode.Parse(File.ReadAllText(file)).AsObject() };
            }

            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }

            listener.Close();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        byte[] BuildReferencesPack()
        {
            var all = new JsonObject();
            foreach (string file in Directory.GetFiles(Path.Combine(dataFolder, "references"), "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                string text = File.ReadAllText(file).Replace("{server}", Url);
                all[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(text);
            }

            return Compress(all.ToJsonString());
        }

        byte[] Bundle(string url)
        {
            string folder = Path.Combine(dataFolder, "bundles", url);
            if (url.Contains("..") || !Directory.Exists(folder))
            {
                return null;
            }

            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
                }
            }

            return stream.ToArray();
        }

        static byte[] Compress(string text)
        {
            var stream = new MemoryStream();
            using (var zlib = new ZLibStream(stream, CompressionLevel.Optimal, true))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zlib.Write(bytes, 0, bytes.Length);
            }

            return stream.ToArray();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Write(context.Response, 500, Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            HttpListenerResponse response = context.Response;

            if (parts.Length == 2 && parts[0] == "references" && parts[1] == "references_pack.json")
            {
                Write(response, 200, Encoding.UTF8.GetBytes("{\"references\":\"references.pack\"}"));
            }
            else if (parts.Length == 2 && parts[0] == "references" && parts[1] == "references.pack")
            {
                Write(response, 200, referencesPack);
                Tell("references pack sent (" + referencesPack.Length + " bytes)");
            }
            else if (parts.Length == 2 && parts[0] == "login")
            {
                Account account = SignIn(parts[1]);
                Write(response, 200, Json(new JsonObject { ["uid"] = account.Uid, ["auth"] = account.Auth }));
                Tell("signed in device " + parts[1] + " as player " + account.Uid);
            }
            else if (parts.Length == 3 && parts[0] == "login")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                string answer = SocialLogin(parts[1], parts[2], HttpUtility.ParseQueryString(body));
                Write(response, 200, Encoding.UTF8.GetBytes(answer));
                Tell("social sign-in of player " + parts[1] + Parameters(body) + " answered " + answer);
            }
            else if (parts.Length == 2 && parts[0] == "bundles")
            {
                byte[] bundle = Bundle(parts[1]);
                Write(response, bundle == null ? 404 : 200, bundle ?? Encoding.UTF8.GetBytes("not found"));
                Tell("bundle " + parts[1] + (bundle == null ? " not found" : " sent (" + bundle.Length + " bytes)"));
            }
            else if (parts.Length == 1 && parts[0] == "ping")
            {
                Write(response, 200, Encoding.UTF8.GetBytes("pong"));
            }
            else if (parts.Length == 3)
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                string received;
                string answer = Call(parts[0], parts[1], parts[2], HttpUtility.ParseQueryString(body), out received);
                bool compressed = CompressedRequests.Contains(parts[2]) && !answer.StartsWith("{\"error\"", StringComparison.Ordinal);
                Write(response, 200, compressed ? Compress(answer) : Encoding.UTF8.GetBytes(answer));
                Tell("\"" + parts[2] + "\" of player " + parts[0] + Parameters(body) + " answered" + (answer.StartsWith("{\"error\"", StringComparison.Ordinal) ? ": " + answer : string.Empty) + received);
            }
            else
            {
                Write(response, 404, Encoding.UTF8.GetBytes("not found"));
            }
        }

        Account SignIn(string deviceId)
        {
            lock (gate)
            {
                Account account;
                if (!accountsByDevice.TryGetValue(deviceId, out account))
                {
                    account = new Account
                    {
                        Uid = (accountsByDevice.Count + 1).ToString(),
                        Auth = Guid.NewGuid().ToString("N"),
                        Player = JsonNode.Parse(newPlayer).AsObject()
                    };
                    accountsByDevice[deviceId] = account;
                    accountsByUid[account.Uid] = account;
                }

                return account;
            }
        }

        // The social bind: a network's account ("social" fb, vk or gpgs, "social_uid") is bound to the player whose
        // social data holds it under "<social>_id", where the client's save_social also writes it. "get" answers the
        // bound player's uid and auth, else {"error":"notfound"}; "bind" binds it to the caller, "unbind" unbinds.
        string SocialLogin(string uid, string auth, System.Collections.Specialized.NameValueCollection form)
        {
            lock (gate)
            {
                Account account;
                if (!accountsByUid.TryGetValue(uid, out account) || account.Auth != auth)
                {
                    return "{\"error\":\"auth\"}";
                }

                string key = form["social"] + "_id";
                string socialUid = form["social_uid"] ?? string.Empty;
                switch (form["method"])
                {
                    case "get":
                        Account bound = accountsByUid.Values.FirstOrDefault(a => socialUid.Length > 0 && (string)a.Player["social"]?[key] == socialUid);
                        return bound == null
                            ? "{\"error\":\"notfound\"}"
                            : new JsonObject { ["uid"] = bound.Uid, ["auth"] = bound.Auth ?? string.Empty }.ToJsonString();
                    case "bind":
                        Social(account)[key] = socialUid;
                        return "{}";
                    case "unbind":
                        Social(account).Remove(key);
                        return "{}";
                    default:
                        return "{\"error\":\"unknown method " + form["method"] + "\"}";
                }
            }
        }

        static JsonObject Social(Account account)
        {
            if (account.Player["social"] == null)
            {
                account.Player["social"] = new JsonObject();
            }

            return account.Player["social"].AsObject();
        }

        // A player asked for by uid, or by a network id bound to it ("fb_id", "vk_id" or "gpgs_id" of its social data).
        Account Known(string id)
        {
            Account account;
            return accountsByUid.TryGetValue(id, out account)
                ? account
                : accountsByUid.Values.FirstOrDefault(a => a.Player["social"] is JsonObject social
                    && new[] { "fb_id", "vk_id", "gpgs_id" }.Any(key => (string)social[key] == id));
        }

        string Call(string uid, string auth, string request, System.Collections.Specialized.NameValueCollection form, out string received)
        {
            received = string.Empty;
            lock (gate)
            {
                Account account;
                if (!accountsByUid.TryGetValue(uid, out account) || account.Auth != auth)
                {
                    return "{\"error\":\"auth\"}";
                }

                switch (request)
                {
                    case "get":
                        var answer = new JsonObject
                        {
                            ["player"] = account.Player.DeepClone(),
                            ["time"] = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds
                        };
                        return answer.ToJsonString();
                    case "init":
                        return Tops().ToJsonString();
                    case "get_friends_social":
                        var profiles = new JsonArray();
                        foreach (JsonNode id in JsonNode.Parse(form["friends"] ?? "[]").AsArray())
                        {
                            Account friend = Known((string)id);
                            if (friend != null)
                            {
                                profiles.Add(new JsonArray((string)id, friend.Player["social"] == null ? new JsonObject() : friend.Player["social"].DeepClone()));
                            }
                        }

                        return new JsonObject { ["friends_social"] = profiles }.ToJsonString();
                    case "get_friend":
                        return Opponent(account, form["friend"] ?? string.Empty);
                    case "init_pvp":
                        return "{}";
                    case "get_friend_map":
                        Account visited;
                        if (!accountsByUid.TryGetValue(form["friend"] ?? string.Empty, out visited))
                        {
                            return "{\"error\":\"unknown player\"}";
                        }

                        return visited.Player["builder_maps"] == null
                            ? "{\"result\":\"empty\"}"
                            : new JsonObject { ["builder_maps"] = visited.Player["builder_maps"].DeepClone() }.ToJsonString();
                    case "package":
                        foreach (JsonNode item in JsonNode.Parse(form["requests"] ?? "[]").AsArray())
                        {
                            string name = (string)item["request"];
                            JsonNode parameters = item["params"];
                            commands.Add(new KeyValuePair<string, string>(name, parameters == null ? "null" : parameters.ToJsonString()));
                            received += "\n  command " + name + " " + Shorter(parameters == null ? "null" : parameters.ToJsonString());
                            if (name == "save_client_data" && parameters != null)
                            {
                                account.Player["client_data"] = parameters["data"] == null ? null : parameters["data"].DeepClone();
                            }
                            else if (name == "save_social" && parameters != null)
                            {
                                Social(account)[(string)parameters["key"]] = parameters["value"] == null ? null : parameters["value"].DeepClone();
                            }
                        }

                        return "{}";
                    default:
                        return "{\"error\":\"unknown request " + request + "\"}";
                }
            }
        }

        // The opponent of a PvP fight in the shape that PvpBattle.Set and FindFriendController read: the player asked
        // for, else the next in uid order of the other players who have a city and resources, each call the one after.
        string Opponent(Account account, string friend)
        {
            var opponents = accountsByUid.Values.Where(a => a.Auth == null && a.Player["builder_maps"] != null && a.Player["limited_resources"] != null)
                .OrderBy(a => a.Uid, StringComparer.Ordinal).ToList();
            Account opponent = opponents.FirstOrDefault(a => a.Uid == friend);
            if (opponent == null && friend.Length == 0 && opponents.Count > 0)
            {
                opponent = opponents[account.Opponents++ % opponents.Count];
            }

            return opponent == null
                ? "{\"result\":\"empty\"}"
                : new JsonObject
                {
                    ["friend"] = opponent.Uid,
                    ["pvp"] = (int?)opponent.Player["static_resources"]?["pvp"]?["amount"] ?? 0,
                    ["fake_friend"] = false,
                    ["resources"] = opponent.Player["limited_resources"].DeepClone(),
                    ["builder_maps"] = opponent.Player["builder_maps"].DeepClone()
                }.ToJsonString();
        }

        // The form fields of a call, but the package's command list, which is told command by command.
        static string Parameters(string body)
        {
            var form = HttpUtility.ParseQueryString(body);
            var fields = form.AllKeys.Where(key => key != null && key != "requests").Select(key => key + "=" + Shorter(form[key]));
            string text = string.Join(" ", fields);
            return text.Length == 0 ? string.Empty : " (" + text + ")";
        }

        // The ratings' "init": in top100, every player's pvp and experience, best first, as [uid, score]; in friend_tops,
        // those of the other players who are bound to a network (the friends who play the game) and their battle scores
        // ("<map>-<zone>-<battle>"), each score negated, as the client reads them.
        JsonObject Tops()
        {
            var friends = accountsByUid.Values.Where(a => a.Auth == null && a.Player["social"] is JsonObject social
                && new[] { "fb_id", "vk_id", "gpgs_id" }.Any(key => social[key] != null)).ToList();
            var top100 = new JsonObject();
            var friendTops = new JsonArray();
            foreach (string kind in new[] { "pvp", "experience" })
            {
                string path = kind == "pvp" ? "static_resources" : "experiences";
                Func<Account, int> score = a => (int?)a.Player[path]?[kind]?["amount"] ?? 0;
                top100[kind] = new JsonArray(accountsByUid.Values.Where(a => score(a) > 0).OrderByDescending(score).Take(100)
                    .Select(a => (JsonNode)new JsonArray(a.Uid, score(a))).ToArray());
                friendTops.Add(new JsonArray(kind, new JsonArray(friends.Select(a => (JsonNode)new JsonArray(a.Uid, -score(a))).ToArray())));
            }

            var battles = new SortedDictionary<string, JsonArray>();
            foreach (Account friend in friends)
            {
                foreach (var map in friend.Player["pve_maps"] as JsonObject ?? new JsonObject())
                foreach (var zone in map.Value?["zones"] as JsonObject ?? new JsonObject())
                foreach (var battle in zone.Value?["battles"] as JsonObject ?? new JsonObject())
                {
                    string key = map.Key + "-" + zone.Key + "-" + battle.Key;
                    if (!battles.ContainsKey(key))
                    {
                        battles[key] = new JsonArray();
                    }

                    battles[key].Add(new JsonArray(friend.Uid, -((int?)battle.Value?["score"] ?? 0)));
                }
            }

            foreach (var battle in battles)
            {
                friendTops.Add(new JsonArray(battle.Key, battle.Value));
            }

            return new JsonObject { ["top100"] = top100, ["friend_tops"] = friendTops };
        }

        static string Shorter(string text)
        {
            return text.Length <= 400 ? text : text.Substring(0, 400) + "...";
        }

        void Tell(string message)
        {
            Action<string> log = Log;
            if (log != null)
            {
                log(message);
            }
        }

        static byte[] Json(JsonNode node)
        {
            return Encoding.UTF8.GetBytes(node.ToJsonString());
        }

        static void Write(HttpListenerResponse response, int status, byte[] body)
        {
            response.StatusCode = status;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
