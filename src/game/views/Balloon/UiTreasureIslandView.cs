/*
 * Shows one treasure island marker on the balloon map and starts its PvE battle on click. Init
 * picks the marker sprite and decides whether the island shows as checked or as holding a found
 * chest. It dims the markers when no balloons remain or the chest is already opened, and it keeps
 * the hover scaling only for islands still open to play. OnIslandClick rechecks the same play
 * conditions, may put a chest trigger on a random ice cell of the battle map, and then switches to
 * the balloon PvE screen.
 */
using UnityEngine;
using Assets.framework.models.balloon;
using Assets.game.stateManager;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager.display;
using System.Collections.Generic;
using assets.framework.models.resources.limitedResources;
using Assets.framework.models.resources.staticResources;
using Assets.game.modelsView.balloon_view;
using Assets.framework.models.balloon.islands;
using Assets.game.logger;
using Assets.game.modelsView.pve_maps.zones.battles.cells;
using Assets.game.views.Buttons;

namespace Assets.game.views.Balloon
{
    public class UiTreasureIslandView : MonoBehaviour
    {
        private StateManager _stateManager;
        private string _viewId;

        public SpriteRenderer IslandSprite;
        public SpriteRenderer CheckedSprite;
        public SpriteRenderer ChestFoundSprite;

        private bool _isFirstBalloon;



        public void Init(StateManager stateManager, string viewId)
        {
            _stateManager = stateManager;
            _viewId = viewId;

            var balloon = _stateManager.Player.Balloons["0"];
            BalloonView balloonView = _stateManager.Views.BalloonsView["0"];
            LimitedResource balloons = _stateManager.Player.LimitedResources["balloons"];

            string markerId = balloonView.BalloonIslandsView[_viewId].MapMarker;
            IslandSprite.sprite = _stateManager.Display.GetSpriteFromSpriteAtlas(markerId);

            // A zero first_balloon amount marks the first balloon trip, and on it every island
            // counts as having a chest.
            _isFirstBalloon = _stateManager.Player.StaticResources["first_balloon"].Amount == 0;

            bool haveChest = balloon.IslandHaveChest(balloon.BalloonIslands[viewId]) || _isFirstBalloon;
            // Checked when the island is cleared, or when the chest was already opened and this
            // island has none.
            CheckedSprite.enabled = balloon.IslandsCleared.Contains(_viewId) || (balloon.ChestOpened && !haveChest);
            // The chest marker stays hidden while the chest is unopened and balloons remain; in
            // every other case it follows haveChest. E.g. chest opened and island has a chest: the
            // marker is shown.
            ChestFoundSprite.enabled = !balloon.ChestOpened && balloons.Amount != 0 ? false : haveChest;

            // An island whose start price cannot be paid shows as checked unless it shows the
            // chest marker.
            if (!balloon.BalloonIslands[_viewId].StartPrice.Check() && !ChestFoundSprite.enabled)
                CheckedSprite.enabled = true;

            IslandSprite.sortingOrder += 50;
            CheckedSprite.sortingOrder += 50;
            ChestFoundSprite.sortingOrder += 50;

            if (balloons.Amount == 0 || balloon.ChestOpened)
            {
                Color color = new Color(1, 1, 1, 0.3f);
                IslandSprite.color = color;
                CheckedSprite.color = color;
                ChestFoundSprite.color = color;
            }

            UIEventListener.Get(gameObject).onClickCustom += OnIslandClick;

            // Only islands with neither marker keep the hover rescale; the others disable the
            // button controller. The click handler stays attached either way, and OnIslandClick
            // rechecks whether the island can be played.
            if (!CheckedSprite.enabled && !ChestFoundSprite.enabled)
            {
                GetComponent<UiButtonController>().RescaleWhenNotHovered = true;
            }
            else
            {
                GetComponent<UiButtonController>().enabled = false;
            }
        }


        private void OnIslandClick(GameObject go)
        {
            var balloon = _stateManager.Player.Balloons["0"];
            BattleView battleView = new BattleView(_stateManager.Views.BalloonsView["0"].BalloonIslandsView[_viewId].DescrNode, _stateManager.Player);
            BalloonIsland island = balloon.BalloonIslands[_viewId];

            // Play starts only when the start price can be paid, no chest has been opened and this
            // island is not cleared.
            if (island.StartPrice.Check() && !balloon.ChestOpened && !balloon.IslandsCleared.Contains(_viewId))
            {
                bool haveChest = balloon.IslandHaveChest(island) || _isFirstBalloon;
                if (haveChest)
                {
                    List<string> iceCellViewIds = new List<string>();

                    foreach (var cell in battleView.MapCells)
                        if (cell.Value.Trigger == "ice")
                            iceCellViewIds.Add(cell.Key);

                    // If the map has no ice cells, no chest trigger is placed even when haveChest
                    // is true.
                    if (iceCellViewIds.Count > 0)
                    {
                        // The integer overload of Range excludes the upper bound, so the index is
                        // always within the list.
                        int randomNumber = UnityEngine.Random.Range(0, iceCellViewIds.Count);
                        string triggerCellViewId = iceCellViewIds[randomNumber];

                        GameLogger.Log("triggerCellViewId = " + triggerCellViewId);
                        
						battleView.MapCells[triggerCellViewId].SetTriggerId("chest_trigger");
                    }
                }

                DisplayManager display = _stateManager.Display;
                // Passes the island model and the battle view, which may hold the chest trigger,
                // as parameters of the new screen.
                display.ShowScreen("UIBalloonPvEScreenView", new Dictionary<string, object>()
                {
                    {"battle", island},
                    {"battleView", battleView},
                    {"prevScore", 0}
                }, null);
            }
        }
    }
}
