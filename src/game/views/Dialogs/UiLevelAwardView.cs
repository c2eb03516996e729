/*
 * Shows a level award preview, but only for items of type "building". The preview uses that
 * building's content for the item's level on builder map "0" and is prepared with the value 50.
 */
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using UnityEngine;


namespace Assets.game.views.Dialogs
{
	public class UiLevelAwardView : MonoBehaviour
	{
		public GameObject BuildingPlacer;

		public void Init(StateManager stateManager, models.items.Item item)
		{
			if (item.ItemType == "building")
			{
				var view = stateManager.Views.BuilderMapsView["0"].BuildingsView[item.BuildingId];
				var go = stateManager.Display.AddChild(BuildingPlacer, view.LevelsView[item.Value.ToString()].Content);
				var buildingView = go.GetComponent<UiBuildingView>();
				buildingView.UnlockedViewItemPrepare(50);

				var size = stateManager.Player.BuilderMaps["0"].Buildings[item.BuildingId].Size;
				// Buildings whose first size dimension is 2 are shifted 35 units left inside the
				// placer.
				if (size[0] == 2)
				{
					go.transform.localPosition = new Vector3(go.transform.localPosition.x - 35, go.transform.localPosition.y);
				}
			}			
		}
	}
}
