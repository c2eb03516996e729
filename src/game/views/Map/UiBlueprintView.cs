/*
 * Shows an item on the map. Building items get their localized name and a half-scale building
 * preview under BuildingPlacer, and other items get only a localized name. Animator triggers drive
 * the appear, disappear, fold and unfold states, and DestroyBlueprint removes the object.
 */
using assets.framework.core.factories;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class UiBlueprintView : MonoBehaviour
    {
        public UILabel BuildingName;
        public GameObject BuildingPlacer;
        public Animator Animator;

        public void Init(StateManager stateManager, models.items.Item item, bool isUnlockedBattle)
        {
            if (item.ItemType == "building")
            {
                BuildingView buildingView = stateManager.Views.BuilderMapsView["0"].BuildingsView[item.BuildingId];
                // Formatting with no arguments turns doubled braces in the localized name into
                // single ones.
                var buildingName = string.Format(Localization.Get(buildingView.Name), new object[0]);

                BuildingName.text = buildingName;

                // The preview uses the level view keyed by the item's Value, so Value 3 picks
                // level "3".
                var building = stateManager.Display.AddChild(BuildingPlacer, buildingView.LevelsView[item.Value.ToString()].Content, false,false);

                building.transform.localScale = new Vector3(0.5F,0.50F);
                var uiBuildingView = building.GetComponent<UiBuildingView>();

                uiBuildingView.ShopItemPrepare();
                var buildingSize = stateManager.Player.BuilderMaps["0"].Buildings[item.BuildingId].Size[0];
                if (buildingSize == 2)
                {
                    // Size-2 buildings shift 35 units left of where they spawned, and other sizes
                    // are centred on the placer.
                    building.transform.localPosition = new Vector3(building.transform.localPosition.x - 35, building.transform.localPosition.y);
                }
                else
                {
                    building.transform.localPosition = Vector3.zero;
                }

                // The offset is read from level "0" and halved to match the 0.5 scale, so [20,
                // -10] moves the preview by (10, -5).
                int[] offset = buildingView.LevelsView[0.ToString()].InfoViewOffset;

                if (offset != null && offset.Length == 2)
                {
                    building.transform.localPosition += new Vector3(offset[0], offset[1], 0) * 0.5f;
                }

                // Inactive children are included, so every sprite in the preview moves to the
                // "Clouds" sorting layer.
                var renderers = building.GetComponentsInChildren<SpriteRenderer>(true);

                foreach (var sprite in renderers)
                {
                    sprite.sortingLayerName = "Clouds";
                }
            }
            else
            {
                BuildingName.text = Localization.Get(item.Name);
            }
            // An unlocked battle makes the blueprint disappear instead of appear.
            Animator.SetTrigger(isUnlockedBattle ? "Disappear" : "Appear");
        }

        public void Disappear()
        {
            if (Animator != null)
            {
                Animator.SetTrigger("Disappear");
            }
        }

        public void Unfold()
        {
            Animator.SetTrigger("Unfold");
        }

        public void Fold()
        {
            Animator.SetTrigger("Fold");
        }

        public void DestroyBlueprint()
        {
            Destroy(gameObject);
        }
    }
}
