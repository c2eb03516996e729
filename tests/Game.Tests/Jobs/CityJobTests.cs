/*
 * Plays the city builder through a Session. Typed lines tap, drag or wait on named scene objects
 * and return what the screens logged. Command names a server command and gives the parameters it
 * was sent with. The assertions then read the player's state, the buildings and the city's
 * citizens. Every test starts its own session from the same saved player and disposes it at the
 * end.
 */
using System.Linq;
using Assets.game.views;
using Assets.game.views.Builder;
using Assets.NavCitizens.CityManager;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The city builder and its citizens, driven by typed input on the returning player
    /// (data/returning_player.json): the townhall on 19, the tavern on 49, a house on 22, a gold mine on 35, a food
    /// farm on 37, a watch tower on 53; 500 gold, 200 crystals, one builder bought and a second one for sale.
    /// </summary>
    public class CityJobTests
    {
        /// <summary>
        /// These typed lines tap the price button in the upgrade dialog and in the skip dialog.
        /// </summary>
        const string Upgrade = "tap UpgradeButtonPlacer/button_Large_TextPrice(Clone)";
        const string Skip = "tap SkipButtonPlacer/button_Large_TextPrice(Clone)";

        [Fact]
        public void MapButton_OpensTheMap_AndTheMapsHomeButtonTheCity_WhereANewHouseStillGetsItsCitizens()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // Tapped while the city's first citizens are still on their way.
                Assert.Contains("screen UIMapScreenView initialised", session.Type("tap map_button(Clone)"));
                Assert.IsType<UiMapScreenView>(Program.FirstScreen());

                Assert.Contains("screen UIMainScreenView initialised", session.Type("tap home_button(Clone)"));
                var builder = Assert.IsType<UiMainScreenView>(Program.FirstScreen()).UiBuilderView;
                // These six are the saved player's buildings, rebuilt along with the main screen.
                Assert.Equal(6, builder.Buildings.Count);

                // The rebuilt city's spawns are its own: a second house, once built, brings its citizen and guard.
                session.Type("tap build_button(Clone)");
                session.Type("tap economics_button");
                session.Type("tap ShopItem_economics_0/IpadItem");
                session.Type("tap accept_button");
                // The house is finished through its completion command, and the wait gives its
                // citizen and guard time to arrive.
                session.Command("complete_upgrade_building");
                session.Type("wait 4");
                // That is one civilian and one guard more than the five and two of a fresh city.
                Assert.Equal(6, builder.CityManager.CitizensListsDictionary[CitizenType.Civilian].Count);
                Assert.Equal(3, builder.CityManager.CitizensListsDictionary[CitizenType.Guard].Count);
            }
        }

        [Fact]
        public void Buy_FromTheShop_DraggedToAFreeCell_PaysAndStands()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // The build button opens the shop and the economics tab lists buildings. Its first
                // item is the house, which appears as a draggable preview.
                session.Type("tap build_button(Clone)");
                session.Type("tap economics_button");
                session.Type("tap ShopItem_economics_0/IpadItem");
                // The preview stands on the free cell nearest the middle (36); a cell down is 44.
                session.Type("drag DragObjectPlace/building_house(Clone)/Tilt/house 0 -140");
                session.Type("tap accept_button");

                // The house costs 100 gold, taking 500 down to 400, and the house count rises to 2
                // together with the saved house.
                Assert.Equal("{\"building\":\"house\",\"cell\":44}", session.Command("buy_building"));
                var houses = session.Buildings("house");
                Assert.Equal(2, houses.Length);
                // The new house is second in the list and stands on the single cell it was dropped
                // on.
                Assert.Equal(new[] { 44 }, houses[1].Cells);
                Assert.Equal(400, session.StateManager.Player.LimitedResources["gold"].Amount);
                Assert.Equal(2, session.StateManager.Player.LimitedResources["house_count"].Amount);
                // The player's map marks cell 44 as taken, and the view has a house under that
                // cell.
                Assert.False(session.StateManager.Player.BuilderMaps["0"].Cells["44"].Free());
                Assert.Equal("house", Object.FindObjectOfType<UiMainScreenView>().UiBuilderView.Cells[44].BuildingPlace.GetComponentInChildren<Assets.game.views.Builder.Buildings.UiBuildingView>().BuildingTemplate.Id);
            }
        }

        [Fact]
        public void Buy_OverAnOccupiedCell_AcceptIsOff_TillTheBuildingIsOnAFreeOne()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap build_button(Clone)");
                session.Type("tap economics_button");
                // Item 3 of the economics tab is the gold storage.
                session.Type("tap ShopItem_economics_3/IpadItem");
                // Onto the food farm's cell 37: Accept's collider is off, so its tap reaches nothing of the builder.
                session.Type("drag DragObjectPlace/building_storage_gold(Clone)/Tilt/storage_gold 140 0");
                session.Type("tap accept_button");
                session.Type("wait 2");
                // While Accept is off, no buy_building reaches the server within the wait.
                Assert.DoesNotContain(session.Server.Commands, c => c.Key == "buy_building");

                // Another 140 to the right moves the building on to the free cell 38, and Accept
                // works again.
                session.Type("drag DragObjectPlace/building_storage_gold(Clone)/Tilt/storage_gold 140 0");
                session.Type("tap accept_button");
                Assert.Equal("{\"building\":\"storage_gold\",\"cell\":38}", session.Command("buy_building"));
            }
        }

        [Fact]
        public void Move_ATappedBuildingDraggedOneCellRight()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap tower");
                session.Type("drag tower 66 0");

                Assert.Contains("\\u0022cell\\u0022:54", session.Command("move_buildings"));
                Assert.Equal(new[] { 54 }, session.Buildings("watch_tower")[0].Cells);
                // The 66 to the right moves the tower from cell 53 to 54 and frees 53.
                Assert.True(session.StateManager.Player.BuilderMaps["0"].Cells["53"].Free());
            }
        }

        [Fact]
        public void Remove_ThroughTheInventoryAndSave()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // The sequence is the inventory mode's button, then the building, then the
                // building menu's inventory button, then save.
                session.Type("tap 6_inventory_button");
                session.Type("tap tower");
                session.Type("tap building_menu_button_inventory(Clone)");
                session.Type("tap InventorySaveButtonPlacer/button_Medium_TextPrice(Clone)");

                Assert.Contains("\\u0022building\\u0022:\\u0022watch_tower\\u0022", session.Command("remove_buildings"));
                // The removed tower stays in the player's buildings but has no cells.
                Assert.Empty(session.Buildings("watch_tower")[0].Cells);
                Assert.True(session.StateManager.Player.BuilderMaps["0"].Cells["53"].Free());
                // The tower's defence point comes back.
                Assert.Equal(5, session.StateManager.Player.LimitedResources["buildings"].Amount);
            }
        }

        [Fact]
        public void Upgrade_StartsFromItsDialog_AndCompletesAfterTheBuildTime()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap cell:22");
                // Tapping cell 22, the house, brings up its building menu, and the menu's upgrade
                // button opens the upgrade dialog.
                Assert.Contains("dialog UIBuildingUpgradeView", session.Type("tap building_menu_button_upgrade(Clone)"));
                session.Type(Upgrade);
                // The upgrade starts on the house whose building id is 3.
                Assert.Equal("{\"building\":\"house\",\"building_id\":\"3\"}", session.Command("start_upgrade_building"));
                // The upgrade takes 150 of the 500 gold.
                Assert.Equal(350, session.StateManager.Player.LimitedResources["gold"].Amount);

                // The completion names construction 0, the builder that took the job, and
                // afterwards the house stands at level 1.
                Assert.Equal("{\"construction\":\"0\"}", session.Command("complete_upgrade_building"));
                Assert.Equal("1", session.Buildings("house")[0].Level.Id);
            }
        }

        [Fact]
        public void Upgrade_SpedUpForCrystals()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartTowerUpgrade(session);
                session.Type("tap tower");
                // While the tower is under construction, its menu offers a speed-up that opens the
                // skip dialog priced in crystals.
                Assert.Contains("dialog UiSkipRequirement", session.Type("tap building_menu_button_upgrade_speedup(Clone)"));
                session.Type(Skip);

                Assert.Equal("{\"construction\":\"0\"}", session.Command("speedup_upgrade_building"));
                Assert.Equal("{\"construction\":\"0\"}", session.Command("complete_upgrade_building"));
                Assert.Equal("1", session.Buildings("watch_tower")[0].Level.Id);
                // Between 11 and 15 of the 200 crystals are spent, so a range is checked rather
                // than one figure.
                Assert.InRange(session.StateManager.Player.StaticResources["crystals"].Amount, 185, 189);
            }
        }

        [Fact]
        public void Upgrade_ShortOfGold_BuysTheShortfallForCrystals()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap townhall");
                session.Type("tap building_menu_button_upgrade(Clone)");
                // 600 gold asked, 500 held: the dialog offers the 100 missing for 10 crystals.
                Assert.Contains("dialog UiSkipRequirement", session.Type(Upgrade));
                session.Type(Skip);

                // The converter buys the missing 100 gold before the upgrade starts, so all 600
                // gold is spent.
                Assert.Equal("{\"converter\":\"gold\",\"amount\":100}", session.Command("converter"));
                Assert.Equal("{\"building\":\"townhall\",\"building_id\":\"1\"}", session.Command("start_upgrade_building"));
                Assert.Equal(190, session.StateManager.Player.StaticResources["crystals"].Amount);
                Assert.Equal(0, session.StateManager.Player.LimitedResources["gold"].Amount);
            }
        }

        [Fact]
        public void Upgrade_WithNoFreeBuilder_FinishesTheOtherForCrystalsFirst()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartTowerUpgrade(session);
                // StartTowerUpgrade leaves the one bought builder busy on the tower, so the
                // house's upgrade first asks to finish that work.
                session.Type("tap cell:22");
                session.Type("tap building_menu_button_upgrade(Clone)");
                Assert.Contains("dialog UiSkipRequirement", session.Type(Upgrade));
                session.Type(Skip);

                // The speed-up finishes the tower, and the freed builder then starts on the house.
                Assert.Equal("{\"construction\":\"0\"}", session.Command("speedup_upgrade_building"));
                Assert.Equal("1", session.Buildings("watch_tower")[0].Level.Id);
                Assert.Equal("{\"building\":\"house\",\"building_id\":\"3\"}", session.Command("start_upgrade_building"));
                // The house now has the builder and is under construction.
                Assert.True(session.Buildings("house")[0].CheckIsUnderConstruction());
            }
        }

        [Fact]
        public void Info_ShowsTheBuildingsFigures()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap townhall");
                Assert.Contains("dialog UIBuildingInfoView", session.Type("tap building_menu_button_info(Clone)"));

                var info = Object.FindObjectOfType<UiBuildingInfoView>();
                Assert.EndsWith(" 2", info.LevelLabel.text);
                // The hit points of the townhall's level 1 (townhall_1), out of those of level 2 (townhall_2).
                var hp = info.StatsGrid.GetComponentInChildren<UiBuildingInfoProgressBarItemView>();
                Assert.Equal("10", hp.AmountLabel.text);
            }
        }

        [Fact]
        public void Collect_FromAMineThatHasProduced()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // Tapping the mine's cell collects what it has produced, with no menu step.
                session.Type("tap cell:35");

                Assert.Equal("{\"building\":\"gold_mine\",\"building_id\":\"4\"}", session.Command("collect_building"));
                // That is 40 gold collected on top of the 500.
                Assert.Equal(540, session.StateManager.Player.LimitedResources["gold"].Amount);
                // Emptied, the mine fills again by 10 every 2 seconds.
                Assert.InRange(session.Buildings("gold_mine")[0].DynamicRenewableResource.Amount, 0, 10);
            }
        }

        [Fact]
        public void ExtraBuilder_BoughtThroughItsDialog()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // The buy button on the extra-builder resource view opens its dialog, and the
                // dialog's large price button buys the builder.
                Assert.Contains("dialog UIExtraBuildersView", session.Type("tap UiExtraBuilderResourceView(Clone)/BuyButtonPlacer/buy_button(Clone)"));
                session.Type("tap ButtonPlacer/button_Large_TextPrice(Clone)");

                Assert.Equal("{\"construction\":\"1\"}", session.Command("construction_buy"));
                Assert.True(session.StateManager.Player.BuilderMaps["0"].CurrentConstructions["1"].Bought);
                // Buying the second builder, construction 1, costs 30 of the 200 crystals and
                // marks it as bought.
                Assert.Equal(170, session.StateManager.Player.StaticResources["crystals"].Amount);
            }
        }

        [Fact]
        public void Citizens_Walk_AndATappedChickenSendsItsAction()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // Five seconds give the city time to spawn its citizens and animals before they
                // are counted.
                session.Type("wait 5");
                var city = Object.FindObjectOfType<UiMainScreenView>().UiBuilderView.CityManager;
                // Three citizens and one per shelter (townhall, house), a guard per shelter, the free builder.
                Assert.Equal(5, city.CitizensListsDictionary[CitizenType.Civilian].Count);
                Assert.Equal(2, city.CitizensListsDictionary[CitizenType.Guard].Count);
                Assert.Single(city.CitizensListsDictionary[CitizenType.Builder]);
                // Four crabs and three chickens also roam the city.
                Assert.Equal(4, city.AllCrabs.Count);
                Assert.Equal(3, city.AllChikens.Count);
                var walker = city.CitizensListsDictionary[CitizenType.Civilian][0];
                var before = walker.NavAgentGo.transform.localPosition;
                session.Type("wait 1");
                // One second of walking moves the first civilian's agent.
                Assert.NotEqual(before, walker.NavAgentGo.transform.localPosition);

                session.Type("tap Chicken_00");
                // Tapping a chicken sends the collect_food action, which adds 5 food and counts 1
                // on its expiring resource.
                Assert.Equal("{\"action\":\"collect_food\"}", session.Command("action"));
                Assert.Equal(505, session.StateManager.Player.LimitedResources["food"].Amount);
                Assert.Equal(1, session.StateManager.Player.ExpiringResources["collect_food"].Amount);
                // The chicken dies and is gone.
                Assert.Equal(2, city.AllChikens.Count);
            }
        }

        /// <summary>
        /// Starts the watch tower's upgrade through its menu and dialog and checks that
        /// construction began. Two tests use it to keep the bought builder busy.
        /// </summary>
        static void StartTowerUpgrade(Session session)
        {
            session.Type("tap tower");
            session.Type("tap building_menu_button_upgrade(Clone)");
            session.Type(Upgrade);
            Assert.True(session.Buildings("watch_tower")[0].CheckIsUnderConstruction());
        }
    }
}
