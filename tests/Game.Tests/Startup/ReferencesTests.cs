using System.IO;
using Assets.game.bundles;
using Assets.game.bundles.repositories;
using Assets.game.bundles.simple;
using Ionic.Zlib;
using UnityEngine;
using Xunit;

namespace Game.Tests.Startup
{
    public class ReferencesTests
    {
        [Fact]
        public void CompressedPackIsReadIntoRepositories()
        {
            GameSetup.Reset();
            var dir = Directory.CreateTempSubdirectory("startup-refs").FullName;
            // The pack holds a version_view with a nested prod_urls node and an empty mock
            // repository, compressed with zlib.
            File.WriteAllBytes(Path.Combine(dir, "references.pack"), ZlibStream.CompressString(
                "{\"version_view\":{\"version_prod\":4,\"prod_urls\":{\"server_url\":\"http://127.0.0.1:1/main\"}},\"mock\":{}}"));

            var pack = new ReferencesDataResource("file://" + dir + "/");
            pack.LoadWWW(false, true, "references.pack");
            // Resources load only as WebResource.Process runs, so it is called every frame, up to
            // 600 frames.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                WebResource.Process();
                return pack.IsComplete;
            }, 600));

            var repositories = new Repositories(pack.RawNode);
            Assert.False(repositories.IsEmpty());
            var versionView = repositories.Get("version_view");
            Assert.Equal(4, versionView.GetInt("version_prod", 0));
            // The nested URL is reached with '/' as the path separator.
            Assert.Equal("http://127.0.0.1:1/main", versionView.GetNode("prod_urls", '/').GetString("server_url", string.Empty));
        }

        [Fact]
        public void IndexFileIsParsedAndMalformedTextBecomesAnErrorNode()
        {
            GameSetup.Reset();
            var dir = Directory.CreateTempSubdirectory("startup-index").FullName;
            File.WriteAllText(Path.Combine(dir, "good.json"), "{\"references\": \"references.pack\"}");
            // The trailing comma makes this text invalid JSON.
            File.WriteAllText(Path.Combine(dir, "bad.json"), "{\"references\": \"references.pack\",}");

            var good = new JsonResource("file://" + dir + "/");
            good.LoadWWW(false, true, "good.json");
            var bad = new JsonResource("file://" + dir + "/");
            bad.LoadWWW(false, true, "bad.json");
            Assert.True(EngineLoop.RunUntil(() =>
            {
                WebResource.Process();
                return good.IsComplete && bad.IsComplete;
            }, 600));

            Assert.Equal("references.pack", good.RawNode.GetString("references", string.Empty));
            Assert.False(good.RawNode.CheckKey("error"));
            // The malformed file still completes: its node carries an "error" key and none of the
            // file's data.
            Assert.True(bad.RawNode.CheckKey("error"));
            Assert.False(bad.RawNode.CheckKey("references"));
        }
    }
}
