using System.IO;
using Assets.game.views.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Asset bundles downloaded from the server: the map's bundle "sector0" (both zones' sectors,
    /// the markers and the zone buttons) is of type "bundle" in data/references/bundles.json, so BundleSource
    /// downloads it from the repository URL, which the server stand-in serves from data/bundles/sector0; a server that
    /// lacks it answers 404.
    /// </summary>
    public class BundleJobTests
    {
        [Fact]
        public void MapButton_DownloadsTheSectorBundleOnce_AndTheMapShowsItsSectorsAndMarkers()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var output = session.Type("tap map_button(Clone)");

                Assert.Contains("game server: bundle sector0 sent", output);
                Assert.Contains("screen UIMapScreenView initialised", output);
                Assert.Equal("map_sector_1(Clone)", Object.FindObjectOfType<MapRoad>().CurrentSector.name);
                Assert.NotNull(GameObject.Find("MapMarker_0"));

                output = session.Type("tap PrevButtonPlacer/next_button(Clone)") + session.Type("wait 1");
                Assert.DoesNotContain("bundle", output);
                Assert.Equal("map_sector_0(Clone)", Object.FindObjectOfType<MapRoad>().CurrentSector.name);
            }
        }

        [Fact]
        public void MapButton_ABundleTheServerLacks_EndsInTheDownloadsError()
        {
            // The game's data/ without data/bundles: bundles.json still names sector0.
            string data = Session.CopyOfDataWithout("bundles");

            try
            {
                using (var session = Session.Start("returning_player.json", data))
                {
                    // Both the bundle and its version-prefixed retry are not found: the load throws.
                    Assert.NotNull(Record.Exception(() => session.Type("tap map_button(Clone)")));
                    Assert.StartsWith("Exception: 404 Not Found\n   at Assets.AssetLib.BundleSource.OnTimerTickLoadPart()", Assert.Single(session.Exceptions));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
