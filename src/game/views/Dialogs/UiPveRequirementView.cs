/*
 * Tells the player that PvE content is locked and how much of a resource is needed. It reads the
 * requirement of battle "0" in zone "0" of map "0" as an OrRequirement, picks its static resource
 * requirement, and shows current and required amounts with the resource's medium icon. The button
 * closes all dialogs and opens the "UITavern" dialog, once.
 */
using assets.framework.models.requirement;
using assets.framework.models.resources.staticResources;
using Assets.game.Components;
using Assets.game.modelsView.content;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiPveRequirementView : UiDialogController
    {
        public GameObject ButtonPlacer;
        public UILabel AmountText;
        public UISprite PvpIcon;
        private Vector2 SizeIcon = new Vector2(520, 350);
        private bool _buttonLock;

        protected override void Init()
        {
            base.Init();

            // The map, zone and battle keys are fixed to "0", so this always describes the
            // requirement of that single battle.
            var typeRequirement = StateManager.Player.PveMaps["0"].Zones["0"].Battles["0"].Requirement as OrRequirement;
            StaticResourceRequirement isResultReq = null;
            // If more than one static resource requirement is present, the last one in the list
            // wins.
            foreach (var typeReq in typeRequirement.Requirements)
            {
                if (typeReq is StaticResourceRequirement)
                    isResultReq = typeReq as StaticResourceRequirement;
            }
            var res = isResultReq.Path.PathResult.GetResult<StaticResource>();
            var amountCur = res.Amount;
            var amountMax = isResultReq.Amount;
            // For example, holding 3 of a required 10 shows "3/10".
            AmountText.text = amountCur + "/" + amountMax;
            var resView = StateManager.Views.StaticResourcesView[res.Id];
            var resViewIcon = StateManager.Views.ContentsView[resView.IconMedium];
            // The icon's atlas is loaded from the content view, then the sprite name is set within
            // it.
            UIAtlas atlas = StateManager.Display.LoadAtlas(resViewIcon);
            PvpIcon.atlas = atlas;
            PvpIcon.spriteName = resViewIcon.Sprite;

            DialogBackground.TitleLabel.text = Localization.Get("ui-dialog_unlock_pve_title");

            var button = ButtonPlacer.GetComponent<ButtonPlacer>();
            var go = StateManager.Display.AddChild(ButtonPlacer,
                "button_" + button.ButtonSize + "_" + button.ButtonType);
            var view = go.GetComponent<UiButtonTextController>();
            view.Init(StateManager, button);
            view.TextLabel.text = Localization.Get("ui-dialog_unlock_pve_button");
            UIEventListener.Get(go).onClickCustom += OnButtonClick;
        }


        private void OnButtonClick(GameObject go)
        {
            // The lock is never cleared, so the button acts only once per dialog.
            if(_buttonLock)
                return;

            _buttonLock = true;

            StateManager.Display.CloseAllDialogs();
            StateManager.Display.ShowDialog("UITavern");
        }
    }
}
