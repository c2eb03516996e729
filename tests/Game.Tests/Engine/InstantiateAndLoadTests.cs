using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Game.Tests.Engine
{
    public class InstantiateAndLoadTests
    {
        class Route : MonoBehaviour
        {
            public List<Transform> Points = new List<Transform>();
            public int Laps;
            int visited;

            public void Visit() { visited++; }
            public int Visited { get { return visited; } }
        }

        [Fact]
        public void Instantiate_copies_the_tree_pointing_inner_references_at_the_copies_and_sharing_outer_ones()
        {
            EngineLoop.Reset();
            GameObject outside = new GameObject("Outside");
            GameObject ship = new GameObject("Ship");
            GameObject flag = new GameObject("Flag");
            flag.transform.SetParent(ship.transform);
            flag.transform.localPosition = new Vector3(0f, 2f, 0f);
            FollowTransform marker = new GameObject("Marker").AddComponent<FollowTransform>();
            marker.transform.SetParent(ship.transform);
            marker.Target = flag.transform;
            FollowTransform watcher = new GameObject("Watcher").AddComponent<FollowTransform>();
            watcher.transform.SetParent(ship.transform);
            watcher.Target = outside.transform;
            Route route = ship.AddComponent<Route>();
            route.Points.Add(flag.transform);
            route.Points.Add(outside.transform);
            route.Laps = 3;
            route.Visit();

            GameObject copy = Object.Instantiate(ship, new Vector3(5f, 0f, 0f), Quaternion.identity);
            EngineLoop.Frame();

            Transform copyFlag = copy.transform.Find("Flag");
            Assert.Equal("Ship(Clone)", copy.name);
            Assert.NotSame(flag.transform, copyFlag);
            Assert.Same(copyFlag, copy.transform.Find("Marker").GetComponent<FollowTransform>().Target);
            Assert.Same(outside.transform, copy.transform.Find("Watcher").GetComponent<FollowTransform>().Target);
            Assert.Equal(new Vector3(5f, 2f, 0f), copy.transform.Find("Marker").position);
            Assert.Equal(new Vector3(0f, 2f, 0f), marker.transform.position);
            Route copyRoute = copy.GetComponent<Route>();
            Assert.Equal(new[] { copyFlag, outside.transform }, copyRoute.Points);
            Assert.NotSame(route.Points, copyRoute.Points);
            Assert.Equal(3, copyRoute.Laps);
            Assert.Equal(0, copyRoute.Visited);
        }

        class Loader : MonoBehaviour
        {
            public GameObject Hero;
            public string Names;

            public IEnumerator Load(string url)
            {
                WWW www = new WWW(url);
                yield return www;
                AssetBundle bundle = www.assetBundle;
                Hero = (GameObject)Instantiate(bundle.LoadAsset("Hero", typeof(GameObject)));
                Names = ((TextAsset)bundle.LoadAsset("Names", typeof(TextAsset))).text;
            }
        }

        const string HeroPrefab = @"{
  ""name"": ""Hero"",
  ""components"": [ { ""type"": ""UnityEngine.SpriteRenderer"", ""fields"": { ""sortingOrder"": 3, ""color"": ""#FF000080"" } } ],
  ""children"": [
    { ""name"": ""Sword"", ""id"": ""sword"", ""position"": [1, 0, 0] },
    { ""name"": ""Hand"", ""components"": [ { ""type"": ""FollowTransform"", ""fields"": { ""Target"": { ""ref"": ""sword"" } } } ] }
  ]
}";

        [Fact]
        public void A_coroutine_waits_for_a_file_WWW_and_loads_a_prefab_and_text_from_its_bundle()
        {
            EngineLoop.Reset();
            string zip = Path.Combine(Path.GetTempPath(), "engine-test-bundle-" + Path.GetRandomFileName() + ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("Hero.prefab.json").Open()))
                    w.Write(HeroPrefab);
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("Names.txt").Open()))
                    w.Write("Archer\nMage");
            }
            try
            {
                Loader loader = new GameObject("Loader").AddComponent<Loader>();
                loader.StartCoroutine(loader.Load(new System.Uri(zip).AbsoluteUri));

                Assert.True(EngineLoop.RunUntil(() => loader.Names != null, 5000));
                EngineLoop.Frame();

                GameObject hero = loader.Hero;
                Assert.Same(hero, GameObject.Find("Hero(Clone)"));
                Assert.Null(GameObject.Find("Hero"));
                Assert.Equal(3, hero.GetComponent<SpriteRenderer>().sortingOrder);
                Assert.Equal(new Color32(255, 0, 0, 128), (Color32)hero.GetComponent<SpriteRenderer>().color);
                Assert.Equal(new Vector3(1f, 0f, 0f), hero.transform.Find("Hand").position);
                Assert.Equal("Archer\nMage", loader.Names);
            }
            finally
            {
                File.Delete(zip);
            }
        }

        [Fact]
        public void A_WWW_with_a_form_posts_its_fields_to_the_local_server_and_reads_the_reply()
        {
            EngineLoop.Reset();
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext ctx = server.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.ContentType + " " + body);
                    ctx.Response.StatusCode = 404;
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                });
                WWWForm form = new WWWForm();
                form.AddField("ts", 7);
                form.AddField("name", "a b&c");

                WWW www = new WWW("http://127.0.0.1:" + port + "/api", form);

                Assert.True(EngineLoop.RunUntil(() => www.isDone, 5000));
                serve.Wait();
                Assert.Equal("POST application/x-www-form-urlencoded ts=7&name=a%20b%26c", www.text);
                Assert.StartsWith("404", www.error);
                Assert.NotEmpty(www.responseHeaders);
            }
        }
    }
}
