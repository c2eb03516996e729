/*
 * Fills a panel presenting one booster as new or upgraded: Init activates the panel, spawns a
 * booster view under BoosterPlace with its tooltip above, sets the new or upgrade marker with the
 * matching localized description, and takes the title from the booster's view data.
 */
using UnityEngine;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Widgets;

namespace Assets.game.views.Dialogs.uiTavern
{
    internal class UpgradeBoosterInfoController : MonoBehaviour
    {
        public GameObject BoosterPlace;
        public UILabel TitleLabel;
        public UILabel DescriptionLabel;

        public void Init(StateManager stateManager, string boosterId, bool isNew)
        {
            gameObject.SetActive(true);
            UIBoosterView boosterView = stateManager.Display.AddChild(BoosterPlace, "UIBoosterView", true, false, null).GetComponent<UIBoosterView>();
            boosterView.Init(stateManager, boosterId, false, TooltipOrientation.Top);
            if (isNew)
            {
                boosterView.SetMarck(true);
                DescriptionLabel.text = Localization.Get("ui-tavern_booster_new", string.Empty);
            }
            else
            {
                boosterView.SetUpgrade(true);
                DescriptionLabel.text = Localization.Get("ui-tavern_booster_level", string.Empty);
            }
            // boosterId must have an entry in the Match3 booster view data; its Title is used as a
            // localization key.
            BoosterMatch3View boosterMatch3View = stateManager.Views.Match3View.BoosterMatch3View[boosterId];
            TitleLabel.text = Localization.Get(boosterMatch3View.Title, string.Empty);
        }
    }
}
