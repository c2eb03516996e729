using System.Linq;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.views.Buttons;
using Assets.game.views.Field;
using Assets.game.views.Widgets;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The special battle and the level helper of zone 3, driven by typed input on data/special_battle_player.json
    /// (the returning player with zones 1 and 2 won, five hearts, 200 crystals). Battle 0 has the battle action damage_x2:
    /// its special start buys a damage_x2 for 10 crystals (buy_damage_x2) and spends it (use_damage_x2) for a
    /// damage modifier of 2. Its townhall at cell 67 has 7 hp in PvE; cell 51 one left lines three up beside it.
    /// Battle 1 has the helper window match3helper_tower and the talk level_helper_tower_talk.
    /// </summary>
    public class SpecialBattleJobTests
    {
        [Fact]
        public void SpecialBattle_StartsPlainly_AndAfterALossSpeciallyForItsPrice_WithDoubleDamage()
        {
            using (var session = Session.Start("special_battle_player.json"))
            {
                session.Type("tap map_button(Clone)");
                session.Type("tap MapMarker_0");
                Assert.Contains("dialog UILevelDialogSpecial", session.Type("wait 1"));
                var special = GameObject.Find("LevelSpecial_xDamage_Button(Clone)").GetComponent<UiButtonIconTextController>();
                Assert.Equal("*2", special.TextLabel.text);
                Assert.Equal("10", special.Label.text);

                session.Type("tap LevelSpecial_Button(Clone)");
                session.Type("wait 4");
                Assert.Equal("{\"pve_map\":\"0\",\"zone\":\"3\",\"battle\":\"0\"}", session.Server.Commands.Last(c => c.Key == "begin_battle").Value);
                Assert.Equal(3, SwapBesideTheTownhall(session));

                session.Type("tap quit_button(Clone)");
                session.Type("tap NoButtonPlacer/button_Medium_TextPrice(Clone)");
                Assert.Contains("dialog UILooseDialog", session.Type("wait 2"));
                Assert.Contains("dialog UILevelDialogSpecial", session.Type("tap RetryButtonPlacer/button_Medium_TextPrice(Clone)") + session.Type("wait 1"));
                Assert.DoesNotContain(session.Server.Commands, c => c.Key == "action");

                session.Type("tap LevelSpecial_xDamage_Button(Clone)");
                session.Type("wait 4");
                Assert.Equal(new[] { "{\"action\":\"buy_damage_x2\"}", "{\"action\":\"use_damage_x2\"}" },
                    session.Server.Commands.Where(c => c.Key == "action").Select(c => c.Value));
                Assert.Equal(190, session.StateManager.Player.StaticResources["crystals"].Amount);
                Assert.Equal(0, session.StateManager.Player.StaticResources["damage_x2"].Amount);
                Assert.Equal(2, session.Server.Commands.Count(c => c.Key == "begin_battle"));
                Assert.Equal(6, SwapBesideTheTownhall(session));
            }
        }

        [Fact]
        public void LevelHelper_ShowsOnTheBattleScreen_AndItsNextLeadsToTheLevelsTalk()
        {
            using (var session = Session.Start("special_battle_player.json"))
            {
                session.Type("tap map_button(Clone)");
                session.Type("tap MapMarker_1");
                session.Type("wait 1");
                session.Type("tap PlayButtonPlacer/button_Large_TextPrice(Clone)");
                session.Type("wait 4");

                var helper = Object.FindObjectOfType<UiTutorialHelper>();
                Assert.Equal("Match3HelperPlacer", helper.transform.parent.name);
                Assert.NotNull(helper.TutorialWindowPlacer.transform.Find("match3helper_tower(Clone)"));
                Assert.Equal("Match three beside the building to hit it.", helper.GetComponentInChildren<UiTutorialDescriptionWindow>().DescriptionLabel.text);
                Assert.DoesNotContain("UIConversations", session.Type("look"));

                session.Type("tap ContinueButtonPlacer/button_Medium_TextPrice(Clone)");
                Assert.Contains("UIConversations(Clone) \"Now knock their building down!\"", session.Type("look"));
                Assert.Null(Object.FindObjectOfType<UiTutorialHelper>());
            }
        }

        /// <summary>
        /// The townhall's hp lost to one swap beside it.
        /// </summary>
        static int SwapBesideTheTownhall(Session session)
        {
            var townhall = (BuildingElementBase)Object.FindObjectOfType<FieldView>().Model[67].Element;
            var hp = townhall.Hp;
            session.Type("drag cell:51 -40 0");
            session.Type("wait 1");
            return hp - townhall.Hp;
        }
    }
}
