using System.Linq;
using Assets.framework.models.quests.triggers;
using Assets.game.views;
using Assets.game.views.Builder;
using Assets.game.views.Field;
using Assets.game.views.Inventory;
using Assets.game.views.Widgets;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The new player's tutorial: data/player.json has tutorial "1" available at its first trigger,
    /// whose steps (data/references/tutorials_view.json) are TutorialDirector's tutorial_0 actions. The comics come in
    /// the bundle "comix1-3" (type "bundle", data/bundles/comix1-3) that the start-up loader downloads. The tutorial
    /// battles tut_0 and tut_1 of zone 0 are won by one swap next to their tower (cell 51 to 50); at the first move
    /// only cells 50 and 51 may move (tutorial_unlock_cells). data/tutorial_city_player.json is that player with both
    /// battles won, its chicken coop (cell 29) with its food due, at the city's trigger "02" (the first house); once the house
    /// stands "03" ends at once and "04" asks for the gold storage (builder_maps storage_gold, the shop's economics item 3),
    /// whose standing ends "04" and "05" and opens "06": the full-screen helper tutorial_fullscreen_helper_resources, then the
    /// talk tutorial_go_to_map, the coop's food tooltip (collect_tooltip) and the map button; after it the map's talks, each trigger finished by
    /// the battle that it asks for (zone 0's battles 0 and 1, zone 1's battle 0), and the last trigger "12", the town
    /// hall's upgrade. Zone 0's battle 1 (two moves, nine reds) marks its tutorial swaps (highlight_cells): cell 34 to
    /// 35, a red cross of seven, then cell 58 down, a red line. data/tutorial_map_player.json is at the map talk before zone 1's battle 0, with the house built.
    /// Trigger "09" follows that battle: the victory's continue opens the map's third talk, home the fence scene
    /// (prefabs tutorial_pirate_ship, tutorial_avatar; talk tutorial_builder_build_watch_tower_talk), the shop locked to
    /// the watch tower (builder building "watch_tower", 150 gold, built in 3 s); its last step makes the action
    /// tutorial_0_watch_tower_placed that completes "09". Trigger "10" completes when the tower stands.
    /// data/tutorial_pvp_player.json is at trigger "11", the PvP preparation, with hero 0 hired and one hammer: the tavern's
    /// hero finds the tutorial opponent (tutorials_view "0"'s tutorial_player, Gorm's city, so the swaps of PvpJobTests win),
    /// the hammer's use gives the rating (action tutorial_0_pvp_battle) that completes "11", and the victory's button
    /// leads to "12", the town hall's upgrade.
    /// </summary>
    public class TutorialJobTests
    {
        [Fact]
        public void FirstComic_ContinueOpensTheFirstBattle_ItsSwapWinsIt_CompleteBattleAndTheNextComic()
        {
            using (var session = Session.Start())
            {
                Assert.Contains("game server: bundle comix1-3 sent", session.Started);
                Assert.IsType<UiTutorialScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("UIComix_1", session.StateManager.Display.CurrentComix.Id);

                session.Type("wait 3");
                session.Type("tap comix_next_button(Clone)");
                var output = session.Type("wait 5");
                Assert.Contains("screen UIPvEScreenView initialised", output);
                Assert.Contains("command begin_battle {\"pve_map\":\"0\",\"zone\":\"0\",\"battle\":\"tut_0\"}", output);

                // A swap that the step does not ask for is refused.
                var field = Object.FindObjectOfType<FieldView>();
                session.Type("drag cell:58 0 -40");
                session.Type("wait 1");
                Assert.Equal(0, field.Model.SpentSteps);

                session.Type("drag cell:51 -40 0");
                output = session.Type("wait 10") + session.Type("wait 5");
                Assert.Contains("command complete_battle", output);
                Assert.Contains("\"battle\":\"tut_0\"", output);
                Assert.True(session.StateManager.Player.PveMaps["0"].Zones["0"].Battles["tut_0"].Score > 0);
                Assert.IsType<UiTutorialScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("UIComix_2", session.StateManager.Display.CurrentComix.Id);

                session.Type("tap comix_next_button(Clone)");
                Assert.Contains("command begin_battle {\"pve_map\":\"0\",\"zone\":\"0\",\"battle\":\"tut_1\"}", session.Type("wait 5"));
            }
        }

        [Fact]
        public void City_TheHouseThenTheGoldStorage_TheCoopsFoodCollected_ThenTheMapButtonOpensTheMap()
        {
            using (var session = Session.Start("tutorial_city_player.json"))
            {
                Assert.IsType<UiMainScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("UIComix_3", session.StateManager.Display.CurrentComix.Id);
                session.Type("wait 3");
                session.Type("tap comix_next_button(Clone)");
                session.Type("wait 10");
                session.Type("wait 10");
                Assert.Contains("UIConversations(Clone) \"Land ho! This island is ours now, chief.\"", session.Type("look"));
                // Steps 2_2 and 2_3 follow the talk: the rubble can be cleared.
                Assert.Contains(Object.FindObjectsOfType<UiGarbageView>(), g => g.CanActivate);

                session.Type("tap UIConversations(Clone)");
                // The build button opens the shop on the house alone.
                session.Type("tap build_button(Clone)");
                Assert.True(Object.FindObjectOfType<UiShopView>().IsShow);
                session.Type("tap ShopItem_economics_0/IpadItem");
                Assert.Contains("\"Take the house and place it on a free spot.\"", session.Type("look"));
                session.Type("tap accept_button");
                var output = session.Type("wait 3");
                Assert.Contains("command buy_building {\"building\":\"house\",\"cell\":35}", output);
                Assert.Contains("command action {\"action\":\"tutorial_0_house_placed\"}", output);

                // Once the house stands ("02", and "03" at once), the talk asks for the gold storage alone.
                Assert.Contains("\"Gold needs a storage. Tap the build button.\"", session.Type("wait 3") + session.Type("look"));
                session.Type("tap build_button(Clone)");
                session.Type("tap ShopItem_economics_3/IpadItem");
                session.Type("tap accept_button");
                output = session.Type("wait 3");
                Assert.Contains("command buy_building {\"building\":\"storage_gold\",\"cell\":36}", output);
                Assert.Contains("command action {\"action\":\"tutorial_0_storage_gold_placed\"}", output);

                // The storage stands ("04", "05"): the resources' full-screen helper, then the coop's food.
                Assert.NotNull(Object.FindObjectOfType<UiTutorialFullscreenHelper>());
                session.Type("wait 4");
                session.Type("tap tutorial_fullscreen_helper_resources(Clone)/ScreenCollider");
                Assert.Contains("\"The chicken coop has food for us. Tap the food to collect it.\"", session.Type("wait 1") + session.Type("look"));
                output = session.Type("tap collect_tooltip") + session.Type("wait 1");
                Assert.Contains("command collect_building {\"building\":\"chicken_coop\",\"building_id\":\"2\"}", output);
                Assert.Equal(240, session.StateManager.Player.LimitedResources["food"].Amount);

                // The coop's tap shows the map button, whose tap opens the map with its first talk.
                session.Type("tap UIConversations(Clone)");
                session.Type("tap cell:29");
                session.Type("wait 1");
                Assert.Contains("screen UIMapScreenView initialised", session.Type("tap map_button(Clone)") + session.Type("wait 3"));
                Assert.Contains("UIConversations(Clone) \"This is the sea map. Beat the pirates on the first island!\"", session.Type("look"));
                Assert.True(Trigger(session, "05").IsCompleted());
                Assert.True(Trigger(session, "06").IsAvailable() && !Trigger(session, "06").IsCompleted());
            }
        }

        [Fact]
        public void FenceScene_AfterZone1sBattle_HomeOpensIt_TheWatchTowerIsPlacedAndBuilt_ThenThePvpPreparationIsAvailable()
        {
            using (var session = Session.Start("tutorial_map_player.json"))
            {
                session.Type("wait 3");
                Assert.Contains("UIConversations(Clone) \"More pirates ahead. Take the next island!\"", session.Type("look"));
                session.Type("tap UIConversations(Clone)");
                session.Type("tap MapMarker_0");
                session.Type("wait 1");
                session.Type("tap PlayButtonPlacer/button_Large_TextPrice(Clone)");
                session.Type("wait 4");
                session.Type("drag cell:51 -40 0");
                var output = session.Type("wait 10") + session.Type("wait 5");
                Assert.Contains("\"zone\":\"1\",\"battle\":\"0\"", output);
                Assert.Contains("dialog UIVictoryDialog", output);

                // The victory's continue (after the rating) opens the map with its third talk.
                session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)");
                session.Type("tap ContinueButtonPlacer/button_Medium_TextPrice(Clone)");
                session.Type("wait 3");
                Assert.Contains("UIConversations(Clone) \"Pirates are sailing for our island, chief! Home, quickly!\"", session.Type("look"));
                session.Type("tap UIConversations(Clone)");

                // Home opens the fence scene: the pirate ship with the tutorial's avatar, the camera slides down.
                output = session.Type("tap home_button(Clone)") + session.Type("wait 5");
                Assert.Contains("screen UIMainScreenView initialised", output);
                Assert.Equal("tutorial_pirate_ship(Clone)", Object.FindObjectOfType<TutorialAvatarController>().transform.parent.parent.name);
                Assert.Equal(Vector3.zero, session.StateManager.Display.GameCamera.transform.localPosition);
                Assert.Contains("\"We need a watch tower. Tap the build button.\"", session.Type("look"));

                session.Type("tap build_button(Clone)");
                session.Type("tap defence_button");
                session.Type("tap ShopItem_defence_0/IpadItem");
                output = session.Type("tap accept_button") + session.Type("wait 1");
                Assert.Contains("\"The builders will finish it in a moment.\"", session.Type("look"));

                // Once the tapped tower stands, trigger "10" is completed.
                output += session.Type("tap tower") + session.Type("wait 4");
                Assert.Contains("command buy_building {\"building\":\"watch_tower\",\"cell\":35}", output);
                Assert.Contains("command action {\"action\":\"tutorial_0_watch_tower_placed\"}", output);
                Assert.True(Trigger(session, "10").IsCompleted());
                Assert.True(Trigger(session, "11").IsAvailable());
            }
        }

        [Fact]
        public void PvpPreparation_TheTavernsHeroFindsTheTutorialOpponent_ABoosterAndSwapsWin_ThenTheTownHallCompletesTheTutorial()
        {
            using (var session = Session.Start("tutorial_pvp_player.json"))
            {
                session.Type("wait 3");
                Assert.Contains("UIConversations(Clone) \"Pirates sank our ship, chief! Time to pay them back.\"", session.Type("look"));
                session.Type("tap UIConversations(Clone)");
                Assert.Contains("dialog UITavern", session.Type("tap pvp_button(Clone)"));
                session.Type("wait 1");
                session.Type("tap HeroView_1000/ButtonPlace/button_Medium_TextPrice(Clone)");
                session.Type("wait 3");
                var screen = Assert.IsType<UiPvPScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.True(screen.TutorialBattle);
                Assert.Equal("angry_neeson52", screen.GetCurrentBattle().OpponentId);
                // The scenario (tutorial_pvp_screen_scenario's step 0) hides the next opponent and quit buttons.
                Assert.Contains("next_opponent_button(Clone) is not on the screen", session.Type("tap next_opponent_button(Clone)"));
                Assert.Contains("quit_button(Clone) is not on the screen", session.Type("tap quit_button(Clone)"));

                // The start and the booster that the steps mark; then Gorm's city (pvp_maps_view 0) falls to the swaps.
                session.Type("tap button_Medium_TextPrice(Clone)");
                session.Type("wait 5");
                session.Type("tap UiBoosterCellView_000/Panel/Widget");
                session.Type("wait 1");
                session.Type("tap cell:20");
                var output = session.Type("tap ConfirmButton") + session.Type("wait 3");
                Assert.Contains("command action {\"action\":\"use_hammer\"}", output);
                Assert.Contains("command action {\"action\":\"tutorial_0_pvp_battle\"}", output);
                session.Type("drag cell:17 40 0");
                session.Type("wait 6");
                session.Type("drag cell:21 -40 0");
                session.Type("wait 6");
                session.Type("drag cell:30 -40 0");
                Assert.Contains("dialog UIPVPVictoryDialog", session.Type("wait 10"));
                Assert.True(Trigger(session, "11").IsCompleted());

                session.Type("tap button_Large_TextPrice(Clone)");
                Assert.Contains("\"Now the town hall. Tap it.\"", session.Type("wait 5") + session.Type("look"));
                session.Type("tap townhall");
                session.Type("tap building_menu_button_upgrade(Clone)");
                output = session.Type("tap button_Large_TextPrice(Clone)") + session.Type("wait 3");
                Assert.Contains("command start_upgrade_building {\"building\":\"townhall\",\"building_id\":\"1\"}", output);
                Assert.Contains("command action {\"action\":\"tutorial_0_townhall_upgrade\"}", output);

                session.Type("wait 10");
                Assert.True(session.StateManager.Player.Tutorials["1"].IsCompleted());
                Assert.False(session.StateManager.TutorialDirector.IsEnabled);
            }
        }

        static Trigger Trigger(Session session, string id)
        {
            var start = (StartRequirementTrigger)session.StateManager.Player.Tutorials["1"].Trigger;
            return ((ChainTrigger)start.Trigger).Triggers[id];
        }
    }
}
