/*
 * Shows a cheer dialog saying a new part is open, with the zone id parsed as an integer plus one;
 * for example, zone "2" displays 3.
 */
using UnityEngine;

namespace Assets.game.Components
{
    public class UiOpenNewPartController : UiDialogController
    {
        public UILabel OpenNewPartLabel;

        private string _zoneId;

        protected override void Init()
        {
            base.Init();
            DialogBackground.TitleLabel.text = Localization.Get("ui-cheer!");
            _zoneId = (string)Param["zone"];
            OpenNewPartLabel.text = string.Format(Localization.Get("ui-open_new_part"), int.Parse(_zoneId) + 1);
        }
    }
}
