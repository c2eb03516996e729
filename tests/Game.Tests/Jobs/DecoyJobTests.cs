using System.Linq;
using Assets.game.views;
using Assets.game.views.Builder;
using Assets.game.views.Field.ElementsViews;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The decoy storages, driven by typed input on the returning player (500 gold, 500 food):
    /// the decoy builder (illusion_builder, 200 gold, the shop's second defence item) offers in its HUD the gold
    /// and food decoys (category "illusion", 50 gold or food each, one of each). Aiyana (data/players/1002.json),
    /// the second opponent that PvP finds, holds a decoy builder and a gold decoy.
    /// </summary>
    public class DecoyJobTests
    {
        const string Builder = "BuildingPlace/building_illusion_builder(Clone)/Tilt/illusion_builder";

        [Fact]
        public void Decoys_PlacedFromTheBuildersHud_ShowTheirStoragesHp_AndGoToTheInventoryWithTheBuilder()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // A gold storage first: a gold decoy's info takes its hp from the storage that it imitates.
                Buy(session, "economics", 3);
                Buy(session, "defence", 1);
                Place(session, "illusion_panel_item(Clone)#1");
                Place(session, "illusion_panel_item(Clone)");

                session.Command("complete_upgrade_building", 4);
                Assert.Equal(new[]
                {
                    "{\"building\":\"storage_gold\",\"cell\":36}",
                    "{\"building\":\"illusion_builder\",\"cell\":34}",
                    "{\"building\":\"storage_gold_illusion\",\"cell\":33}",
                    "{\"building\":\"storage_food_illusion\",\"cell\":38}"
                }, session.Server.Commands.Where(c => c.Key == "buy_building").Select(c => c.Value));
                Assert.Equal(new[] { 33 }, session.Buildings("storage_gold_illusion")[0].Cells);
                Assert.Equal(new[] { 38 }, session.Buildings("storage_food_illusion")[0].Cells);
                Assert.Equal(150, session.StateManager.Player.LimitedResources["gold"].Amount);
                Assert.Equal(450, session.StateManager.Player.LimitedResources["food"].Amount);
                // Both placed, the builder's HUD offers neither again.
                session.Type("tap " + Builder);
                var look = session.Type("look");
                Assert.Contains("building_menu_button_info(Clone)", look);
                Assert.DoesNotContain("illusion_panel_item", look);

                Assert.Equal("3", InfoHp(session, "storage_gold_illusion"));
                session.Type("tap OkButtonPlacer/button_Medium_TextPrice(Clone)");

                // Stored, the builder takes its decoys along; they get no place of their own in the inventory.
                session.Type("tap 6_inventory_button");
                session.Type("tap " + Builder);
                session.Type("tap building_menu_button_inventory(Clone)");
                Assert.Equal("illusion_builder", Assert.Single(Object.FindObjectsOfType<UiInventoryItemView>()).BuildingTemplate.Id);
                session.Type("tap InventorySaveButtonPlacer/button_Medium_TextPrice(Clone)");

                var removed = session.Command("remove_buildings");
                Assert.Contains("\\u0022building\\u0022:\\u0022storage_gold_illusion\\u0022", removed);
                Assert.Contains("\\u0022building\\u0022:\\u0022storage_food_illusion\\u0022", removed);
                Assert.Empty(session.Buildings("storage_gold_illusion")[0].Cells);
                Assert.True(session.StateManager.Player.BuilderMaps["0"].Cells["38"].Free());
            }
        }

        [Fact]
        public void FoodDecoy_WithNoFoodStorageOwned_ItsInfoShowsTheDecoysOwnHp()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Buy(session, "defence", 1);
                Place(session, "illusion_panel_item(Clone)#2");

                Assert.Equal("3", InfoHp(session, "storage_food_illusion"));
            }
        }

        [Fact]
        public void Pvp_AnOpponentsGoldDecoy_StandsOnTheFieldWithTheDecoysAnimation()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap pvp_button(Clone)");
                session.Type("tap HeroView_1000/ButtonPlace/button_Medium_TextPrice(Clone)");
                session.Type("wait 3");
                session.Type("tap next_opponent_button(Clone)");
                session.Type("wait 4");

                Assert.Equal("1002", Assert.IsType<UiPvPScreenView>(session.StateManager.Display.CurrentScreen).GetCurrentBattle().OpponentId);
                var decoy = Assert.Single(Object.FindObjectsOfType<StorageBuildingElementView>());
                Assert.Equal("storage_gold_illusion_0", decoy.Model.Id);
                Assert.Same(decoy.IllusionStorageController, decoy.GetComponent<Animator>().runtimeAnimatorController);
            }
        }

        /// <summary>Places the decoy of the builder's HUD item and waits for it to be built.</summary>
        static void Place(Session session, string panelItem)
        {
            session.Type("tap " + Builder);
            session.Type("tap " + panelItem);
            session.Type("tap accept_button");
            session.Type("wait 3");
        }

        /// <summary>Opens the decoy's info and reads its hp row.</summary>
        static string InfoHp(Session session, string decoy)
        {
            session.Type("tap " + decoy);
            Assert.Contains("dialog UIBuildingInfoView", session.Type("tap building_menu_button_info(Clone)"));
            return Object.FindObjectOfType<UiBuildingInfoView>().StatsGrid.GetComponentInChildren<UiBuildingInfoProgressBarItemView>().AmountLabel.text;
        }

        static void Buy(Session session, string category, int item)
        {
            session.Type("tap build_button(Clone)");
            session.Type("tap " + category + "_button");
            session.Type("tap ShopItem_" + category + "_" + item + "/IpadItem");
            session.Type("tap accept_button");
            session.Type("wait 3");
        }
    }
}
