/*
 * The balloon feature's dialog. Init sets the show and hide animations and disables the
 * background. It wires the close button, then fills the island views and the attempts text from
 * the player's balloon "0" and the "balloons" limited resource, and calls base.Init last. When
 * attempts run out or the chest is open, a completed label appears, and its text says which of the
 * two happened.
 */
using System.Collections.Generic;
using Assets.framework.models.balloon;
using assets.framework.models.resources.limitedResources;
using Assets.game.Components;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiBalloonDialogView : UiDialogController
    {
        public GameObject CloseButton;

        public List<Balloon.UiTreasureIslandView> Islands;
        public UILabel AttemptsLabel;
        public UILabel CompletedLabel;


        protected override void Init()
        {
            ShowAnimation = "showUIBalloon";
            HideAnimation = "hideUIBalloon";
            Param["disableBackground"] = true;

            UIEventListener.Get(CloseButton).onClickCustom += OnCloseClicked;

            InitView();

            // Called last so the animation names, the background parameter and the filled view are
            // in place when the base dialog setup runs.
            base.Init();
        }


        private void InitView()
        {
            Assets.framework.models.balloon.Balloon playerMapBalloon = this.StateManager.Player.Balloons["0"];
            List<string> islands = playerMapBalloon.AvailableIslands;

            // The loop runs over the available islands, so Islands must hold at least that many
            // views or indexing throws; any extra views are left untouched.
            for (int i = 0; i < islands.Count; i++)
            {
                Islands[i].Init(StateManager, islands[i]);
            }

            LimitedResource attemptsResource = this.StateManager.Player.LimitedResources["balloons"];
            // Example: Amount 3 with the chest closed shows "*3". Amount 0 shows "*0" with the
            // failed text. An opened chest shows "*0" with the completed text, whatever Amount is.
            if (attemptsResource.Amount == 0 || playerMapBalloon.ChestOpened)
            {
                CompletedLabel.gameObject.SetActive(true);
                // Forced to "*0" even when attempts remain, because an opened chest also ends the
                // feature.
                AttemptsLabel.text = "*0";

                if (playerMapBalloon.ChestOpened)
                {
                    CompletedLabel.text = Localization.Get("ui-balloon_dialog_completed");
                }
                else
                {
                    CompletedLabel.text = Localization.Get("ui-balloon_dialog_failed");
                }
            }
            else
            {
                AttemptsLabel.text = "*" + attemptsResource.Amount;
            }
        }
    }
}
