/*
 * Placers for the PvE match screen's boosters, tasks, score, exit, helper, moves and resources;
 * anchoring is inherited.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
  public class PveOrientationController : OrientationController
  {
    public GameObject BoostersPlacer;
    public GameObject TasksPlacer;
    public GameObject ScorePlacer;
    public GameObject ExitButtonPlacer;
    public GameObject Match3HelperPlacer;
    public GameObject MovesPlacer;
    public GameObject RightResourcesPlacer;
  }
}
