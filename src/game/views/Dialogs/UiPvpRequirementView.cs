/*
 * Tells the player that PvP is locked and names the battle that unlocks it. The battle name comes
 * from the current PvP's battle-complete requirement, resolved through map "0" view data. The
 * button opens the map screen once.
 */
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.Components;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiPvpRequirementView : UiDialogController
    {
        public GameObject ButtonPlacer;
        public UILabel Text;
        private Vector2 SizeIcon = new Vector2(520, 350);
        private bool _buttonLock;
        protected override void Init()
        {
            base.Init();
            
            DialogBackground.TitleLabel.text = Localization.Get("ui-dialog_find_hero_title");
            var nameBattle = string.Empty;
            // When the PvP requirement has no battle-complete part, the name stays empty and the
            // message is formatted with an empty string.
            var requirement = StateManager.Player.CurrentPvP.Requirement.GetRequirement<BattleCompleteRequirement>() as BattleCompleteRequirement;
            if (requirement != null)
            {
                var zone = requirement.Path.PathResult.GetObject<Zone>();
                var battle = requirement.Path.PathResult.GetResult<PveBattle>();
                // The zone and battle ids from the requirement path index the views of map "0" to
                // get the battle title.
                var battleView = StateManager.Views.PveMapsView["0"].Match3Zones[zone.Id].BattlesView[battle.Id];
                nameBattle = battleView.Title;
            }
            // The localized text must contain a {0} placeholder, which receives the battle title.
            Text.text = string.Format(Localization.Get("ui-unlock_pvp"), nameBattle);

            var button = ButtonPlacer.GetComponent<ButtonPlacer>();
            var go = StateManager.Display.AddChild(ButtonPlacer,
                "button_" + button.ButtonSize + "_" + button.ButtonType);
            var view = go.GetComponent<UiButtonTextController>();
            view.Init(StateManager, button);
            view.TextLabel.text = Localization.Get("ui-go_to_map");
            UIEventListener.Get(go).onClickCustom += OnButtonClick;
        }

        private void OnButtonClick(GameObject go)
        {
            // The lock is never reset, so repeated clicks open the map screen only once.
            if(_buttonLock)
                return;

            _buttonLock = true;
            StateManager.Display.ShowScreen("UIMapScreenView");
        }
    }
}
