using System.Linq;
using Assets.game.Components;
using Assets.game.views;
using Assets.game.views.Inventory;
using Assets.game.views.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// What a first victory leads to besides the map, on the player of data/zone_end_player.json, the
    /// veteran with zone 1 all won: zone 2's two battles are open. Battle 0's view has an item, the food storage, whose
    /// building is locked in the city's shop until that battle is won; battle 1 is the zone's last, and the zone has
    /// the comic UIComix_4 (bundle "comix4"). Both battles are won by one swap next to their tower (cell 51 to 50).
    /// </summary>
    public class VictoryJobTests
    {
        [Fact]
        public void ItemsBattleWon_TheVictoryLeadsToTheNewBuilding_ThenInTheCitysShop()
        {
            using (var session = Session.Start("zone_end_player.json"))
            {
                Win(session, "0");
                var output = session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)");
                Assert.Contains("dialog UiNewBuildingUnlocked", output);
                var dialog = Assert.IsType<UiNewBuildingUnlocked>(session.StateManager.Display.CurrentDialog);
                Assert.Equal("building_storage_food", dialog.NameLabel.text);

                session.Type("tap ContinueButtonPlacer/button_Medium_TextPrice(Clone)");
                Assert.IsType<UiMapScreenView>(session.StateManager.Display.CurrentScreen);
                session.Type("tap home_button(Clone)");
                session.Type("wait 2");
                session.Type("tap build_button(Clone)");
                var item = Object.FindObjectsOfType<UiShopItemSelector>().Single(i => i.GetBuildingTemplate().Id == "storage_food").IpadItem;
                Assert.True(item.ItemPlacer.activeSelf);
                Assert.False(item.LockedLabel.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void ZonesLastBattleWon_ShowsTheZonesComic_WhoseContinueOpensTheMap()
        {
            using (var session = Session.Start("zone_end_player.json"))
            {
                Win(session, "1");
                var output = session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)") + session.Type("wait 3");
                Assert.Contains("game server: bundle comix4 sent", output);
                Assert.IsType<UiTutorialScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("UIComix_4", session.StateManager.Display.CurrentComix.Id);

                Assert.Contains("screen UIMapScreenView initialised", session.Type("tap comix_next_button(Clone)") + session.Type("wait 5"));
                Assert.Equal("map_sector_2(Clone)", Object.FindObjectOfType<MapRoad>().CurrentSector.name);
            }
        }

        static void Win(Session session, string battle)
        {
            session.Type("tap map_button(Clone)");
            session.Type("tap MapMarker_" + battle);
            session.Type("wait 1");
            session.Type("tap PlayButtonPlacer/button_Large_TextPrice(Clone)");
            session.Type("wait 4");
            session.Type("drag cell:51 -40 0");
            Assert.Contains("dialog UIVictoryDialog", session.Type("wait 10"));
            Assert.Contains("\"zone\":\"2\",\"battle\":\"" + battle + "\"", session.Server.Commands.Last(c => c.Key == "complete_battle").Value);
        }
    }
}
