using System.Linq;
using System.Reflection;
using Assets.game.views;
using Assets.game.views.Builder;
using Assets.game.views.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// What the start mends of the time away: the returning player whose defence was lost after
    /// the last login (data/recovering_player.json: Gorm's two-star attack, half the city crushed, is newer than the
    /// saved lastLoginTime) sees the city recover; the one whose last session ended in zone 1's battle 0
    /// (data/interrupted_battle_player.json: the pve map's current_battles holds it) has that battle failed.
    /// </summary>
    public class RecoveryJobTests
    {
        [Fact]
        public void DefenceLostWhileAway_TheCityOpensRecovering_TheBarsRunOut_AndTheNextStartShowsNone()
        {
            using (var session = Session.Start("recovering_player.json"))
            {
                var builder = Object.FindObjectOfType<UiMainScreenView>().UiBuilderView;
                // The replay's 50 percent of six buildings: the town hall and two more, each under its damage.
                var recovering = builder.Buildings.Values.Where(b => b.RecoverInProgress).ToList();
                Assert.Equal(3, recovering.Count);
                Assert.Contains(recovering, b => b.BuildingTemplate.Id == "townhall");
                Assert.All(recovering, b => Assert.NotNull(b.GetComponentInChildren<UiBuildingViewRecoverDamage>()));

                session.Type("wait 3");
                var bars = builder.HpHUDPanel.GetComponentsInChildren<UiBuildingViewRecoveringBar>();
                Assert.Equal(3, bars.Length);
                Assert.All(bars, bar => Assert.InRange(bar.FilledSprite.Progress, 0.01f, 0.5f));
                var lastLogin = session.StateManager.Player.Settings.GetInt("lastLoginTime", 0);
                Assert.True(lastLogin > 1797000000);
                Assert.Contains("\"lastLoginTime\":" + lastLogin, session.Saved());

                session.Type("wait 12");
                Assert.Empty(builder.HpHUDPanel.GetComponentsInChildren<UiBuildingViewRecoveringBar>());
                Assert.DoesNotContain(builder.Buildings.Values, b => b.RecoverInProgress);
                Assert.Empty(builder.GetComponentsInChildren<UiBuildingViewRecoverDamage>());

                session.Restart();
                builder = Object.FindObjectOfType<UiMainScreenView>().UiBuilderView;
                Assert.DoesNotContain(builder.Buildings.Values, b => b.RecoverInProgress);
            }
        }

        [Fact]
        public void BattleLeftRunning_IsFailedAtTheStart_AndTheMapShowsItNotWon()
        {
            using (var session = Session.Start("interrupted_battle_player.json"))
            {
                Assert.Equal("{\"pve_map\":\"0\",\"zone\":\"1\",\"battle\":\"0\",\"fuuu_factor\":0,\"seed\":0}", session.Command("fail_battle"));
                var pveMap = session.StateManager.Player.PveMaps["0"];
                Assert.Equal(string.Empty, pveMap.CurrentBattles["0"].CurrentBattleZoneId);
                // The fail price took the one heart.
                Assert.Equal(0, session.StateManager.Player.RenewableResources["pve_energy"].Amount);

                Assert.Contains("screen UIMapScreenView", session.Type("tap map_button(Clone)"));
                var marker = GameObject.Find("MapMarker_0").GetComponent<UiMapMarkerView>();
                var battle = pveMap.Zones["1"].Battles["0"];
                Assert.Same(battle, typeof(UiMapMarkerView).GetField("_pveBattle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(marker));
                Assert.Equal(0, battle.Score);
                // Zone 1's battle 0: the active pin, no stars.
                Assert.Same(marker.ArraySprites[2], marker.PinSpriteRender.sprite);
                Assert.All(marker.Stars, star => Assert.False(star.gameObject.activeSelf));
            }
        }
    }
}
