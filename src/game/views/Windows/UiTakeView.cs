/*
 * A MonoBehaviour that holds a grid and prefabs for limited and static resource views. Its Init
 * entry point takes the state manager, the battle model and its view, and the enemy player.
 */
using Assets.framework.core.utils;
using Assets.framework.models.pve_maps.zones.battles;
using UnityEngine;
using Assets.game.views.Buttons;
using Assets.game.stateManager;
using Assets.game.modelsView.pve_maps.zones.battles;
namespace Assets.game.views.Windows
{
    public class UiTakeView : MonoBehaviour
    {
		public UIGrid grid;
		public GameObject UiLimitedResourceViewPrefab;
		public GameObject UiStaticResourceViewPrefab;
		
		public void Init(StateManager stateManager, PveBattle model, BattleView viewModel, Player enemy)
		{
		
		}
		
		
	}
}
