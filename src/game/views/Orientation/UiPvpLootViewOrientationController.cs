/*
 * Unity component holding editor-assigned references for the PvP loot dialog: root, background
 * widget, resource grid, several placers, avatar name label and background sprites. It contains no
 * logic.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
  public class UiPvpLootViewOrientationController : MonoBehaviour
  {
    public GameObject Root;

    public UIWidget DialogBackground;

    public UIGrid ResourcePlacer;

    public GameObject MoveObjectPlacer;

    public GameObject RewardRatingPenaltyPlacer;

    public GameObject RewardRatingPenaltyGo;

    public GameObject AvatarPlacer;

    public UILabel AvatarName;

    public UISprite BackgroundSprite;

    public UISprite GradientSprite;

    public UISprite EnemyBackgroundSprite;

    public UISprite LootBackgroundSprite;

    public UISprite DefeatBackground;
  }
}
