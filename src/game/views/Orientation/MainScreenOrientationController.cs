/*
 * Placer objects for the main screen's resource bars, build, map, PvP, starter pack, jabber and
 * settings buttons, inventory controls, sign, side panel and chat bounds. The base class anchors
 * Root when Start runs.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
  public class MainScreenOrientationController : OrientationController
  {
    public GameObject LeftResourcesPlacer;
    public GameObject RightResourcesPlacer;
    public GameObject BuildButtonPlacer;
    public GameObject MapButtonPlacer;
    public GameObject PvpButtonPlacer;
    public GameObject StarterPackButtonPlacer;
    public GameObject InventorySaveButtonPlacer;
    public GameObject InventoryEraseButtonPlacer;
    public GameObject InventoryDeleteButtonPlacer;
    public GameObject InventoryExitButtonPlacer;
    public GameObject CompanySignPlacer;
    public GameObject SidePanelPlacer;
    public GameObject JabberButtonPlacer;
    public GameObject ChatBounds;
    public GameObject SettingsButtonPlacer;
  }
}
