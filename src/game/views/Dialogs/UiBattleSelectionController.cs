/*
 * A panel offering PvP and PvE choices, laid out by one of two orientation controllers. Init
 * stores the state manager, picks the current orientation and fills the PvP-locked hint. It then
 * hides the panel with force and adds a close button that hides it. OnChangeOrientation can run
 * again later: it moves the PvP and PvE button children from the previous layout's placers into
 * the new one's, switches which layout object is active, and refreshes anchors and sprite widths.
 * Show and Hide do nothing while the tutorial director is enabled, unless forced.
 */
using System.Linq;
using Assets.framework.models.balloon;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Orientation;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiBattleSelectionController : MonoBehaviour
    {
        public GameObject Panel;

        public UiBattleSelectionOrientationController CurrentOrientation { get; private set; }

        public UiBattleSelectionOrientationController Horizintal;
        public UiBattleSelectionOrientationController Vertical;

        public UiButtonController CloseButtonController { get; private set; }
        public UiButtonTextController PvpButtonController { get; private set; }
        public UiButtonTextController PveButtonController { get; private set; }
        public UiGetFriendButtonView GetFriendButtonView { get; private set; }

        public GameObject CloseButtonPlacer;

        private StateManager _stateManager;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            OnChangeOrientation();

            FillPvpLockedLabel();

            // Forced, so the panel starts hidden even while the tutorial is enabled.
            Hide(true);

            GameObject closeBtn = stateManager.Display.AddChild(CloseButtonPlacer, "close_button");
            CloseButtonController = closeBtn.GetComponent<UiButtonController>();
            CloseButtonController.Init(stateManager);

            // Assigning with "=" replaces any earlier click handlers on the close button. The
            // click uses the non-forced Hide, so during the tutorial it has no effect.
            UIEventListener.Get(closeBtn).onClickCustom = go => { Hide(); };
        }

        private void FillPvpLockedLabel()
        {
            // Both layouts' labels are updated, so the hint is correct whichever layout becomes
            // active later.
            bool isLocked = !_stateManager.Player.CurrentPvP.Requirement.Check();
            Horizintal.LockedPvPLabel.enabled = isLocked;
            Vertical.LockedPvPLabel.enabled = isLocked;

            if (isLocked)
            {
                // Only a battle-completion requirement can be turned into text. Any other
                // requirement type yields null, and the hint is then hidden in both layouts.
                BattleCompleteRequirement requirement = _stateManager.Player.CurrentPvP.Requirement.GetRequirement<BattleCompleteRequirement>() as BattleCompleteRequirement;
                if (requirement != null)
                {
                    Zone zone = requirement.Path.PathResult.GetObject<Zone>();
                    PveBattle battle = requirement.Path.PathResult.GetResult<PveBattle>();
                    // The zone and battle ids from the requirement's path are looked up in PvE map
                    // "0" to get the battle's display title.
                    BattleView battleView = _stateManager.Views.PveMapsView["0"].Match3Zones[zone.Id].BattlesView[battle.Id];

                    // The localized "ui-unlock_pvp" text is a format string that receives the
                    // battle title as {0}.
                    string text = string.Format(Localization.Get("ui-unlock_pvp"), battleView.Title);
                    Horizintal.LockedPvPLabel.text = text;
                    Vertical.LockedPvPLabel.text = text;
                }
                else
                {
                    Horizintal.LockedPvPLabel.enabled = false;
                    Vertical.LockedPvPLabel.enabled = false;
                }
            }
        }

        public void Hide(bool forced = false)
        {
            // While the tutorial director is enabled, a non-forced call leaves the panel as it is.
            if (forced || !_stateManager.TutorialDirector.IsEnabled)
            {
                Panel.SetActive(false);
            }
        }

        public void Show(bool forced = false)
        {
            if (forced || !_stateManager.TutorialDirector.IsEnabled)
            {
                Panel.SetActive(true);
            }
        }

        private UiBattleSelectionOrientationController GetOrientation()
        {
            // Desktop always uses the horizontal layout; on mobile the layout follows
            // IsHorizontal.
            return ScreenInfo.IsMobile ? (ScreenInfo.IsHorizontal ? Horizintal : Vertical) : Horizintal;
        }

        public void OnChangeOrientation()
        {
            UiBattleSelectionOrientationController prevOrientation = CurrentOrientation;
            CurrentOrientation = GetOrientation();

            // On the first call, from Init, there is no previous layout, so nothing is moved and
            // only the chosen layout is activated.
            if (prevOrientation != null)
            {
                // ToList copies the children first, because SetParent removes each child from the
                // transform being enumerated. Passing false keeps each button's local position
                // relative to its new placer.
                foreach (Transform child in prevOrientation.PvpButtonPlacer.transform.Cast<Transform>().ToList())
                {
                    child.SetParent(CurrentOrientation.PvpButtonPlacer.transform, false);
                }

                foreach (Transform child in prevOrientation.PveButtonPlacer.transform.Cast<Transform>().ToList())
                {
                    child.SetParent(CurrentOrientation.PveButtonPlacer.transform, false);
                }

                // If the new layout is the same object as the old one, the children return to the
                // same placer, and the object is deactivated here and reactivated just below.
                prevOrientation.gameObject.SetActive(false);
            }

            CurrentOrientation.gameObject.SetActive(true);

            // Anchors and widths are refreshed after activation, so the widgets recompute against
            // the layout that is now active.
            CloseButtonPlacer.GetComponent<UIWidget>().UpdateAnchors();
            CurrentOrientation.UpdateWidgetsAnchors();
            CurrentOrientation.UpdateSpritesWidth();
        }
    }
}
