/*
 * Shows one zone on the global map as a tile with its star tally, a current-zone highlight and a
 * locked look, and raises SelectZone shortly after a click. Init stores the zone that
 * GetStarsNumber and SetCurrentZone rely on.
 */
using System;
using System.Collections;
using Assets.framework.models.pve_maps.zones;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class GlobalMapItem : MonoBehaviour
    {
        public UISprite StarsBack;
        public UISprite CurrentSectorSprite;
        public UILabel StarsLabel;
        public UISprite MainSprite;

        public Zone CurZone { get;private set; }

        public Action<Zone> SelectZone;

        //==================================================================
        //[PUBLIC] INIT METHODS START
        //==================================================================

        public void Init(StateManager stateManager, bool isOpened, bool isCurrent, Zone zone)
        {
            CurZone = zone;

            if (!isOpened)
            {
                // Locked tiles are tinted dark and semi-transparent and lose their collider, so
                // clicks cannot reach them.
                MainSprite.color = new Color32(0, 0, 0, 150);
                StarsBack.color = new Color32(0, 0, 0, 150);
            }

            GetComponent<BoxCollider>().enabled = isOpened;
            CurrentSectorSprite.enabled = isCurrent;

            int currentStars;
            int allStars;

            GetStarsNumber(stateManager, CurZone, out currentStars, out allStars);

            StarsLabel.text = currentStars + "/" + allStars;

            UiButtonController controller = GetComponent<UiButtonController>();

            if (controller != null)
            {
                controller.Init(stateManager, null);
            }
        }

        //==================================================================
        //[PUBLIC] GLOBAL MAP ITEM METHODS START
        //==================================================================

        public void GetStarsNumber(StateManager stateManager, Zone zone, out int currentStars, out int allStars)
        {
            // The view is looked up through CurZone, but player battles come from the zone
            // argument, so Init must have set CurZone first.
            var zoneView = stateManager.Views.PveMapsView["0"].Match3Zones[CurZone.Id];
            currentStars = 0;
            allStars = 0;

            foreach (var battleView in zoneView.BattlesView)
            {
                int result;
                // Battle views with non-numeric ids are left out of both totals.
                if (!int.TryParse(battleView.Value.Id, out result))
                {
                    continue;
                }

                int curStars = 0;
                int maxStars = 0;

                var battle = stateManager.Player.PveMaps["0"].Zones[zone.Id].Battles[battleView.Value.Id];

                // curStars ends as the 1-based index of the last threshold the score meets:
                // thresholds 100, 200, 300 and a score of 250 give 2 of 3.
                for (int i = 0; i < battle.Stars.Count; i++)
                {
                    var star = battle.Stars[i];

                    if (battle.Score >= star)
                    {
                        curStars = i + 1;
                    }

                    maxStars = i + 1;
                }

                currentStars += curStars;
                allStars += maxStars;
            }
        }

        public void OnSectorClick()
        {
            StartCoroutine(LoadSector());
        }

        public void SetCurrentZone(Zone zone)
        {
            // The highlight is on only when the given zone equals this tile's zone.
            CurrentSectorSprite.enabled = (CurZone == zone);
        }

        private IEnumerator LoadSector()
        {
            yield return new WaitForSeconds(0.2f);

            if (SelectZone != null)
            {
                SelectZone(CurZone);
            }
        }
    }
}
