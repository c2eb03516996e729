/*
 * Placers for the PvP screen's boosters, helper, moves, resources, next, start and home buttons,
 * tutorial arrow, loot, level and stars. The base class anchors Root on Start.
 */
using UnityEngine;


namespace Assets.game.views.Orientation
{
  public class PvpOrientationController : OrientationController
  {
    public GameObject BoostersPlacer;
    public GameObject Match3HelperPlacer;
    public GameObject MovesPlacer;
    public GameObject RightResourcesPlacer;
    public GameObject LeftResourcesPlacer;
    public GameObject NextButtonPlacer;
    public GameObject StartButtonPlacer;
    public GameObject HomeButtonPlacer;
    public GameObject TutorialArrowPlacer;
    public GameObject LootPlacer;
    public GameObject PlayerLevelPlacer;
    public GameObject StarsPlacer;
  }
}
