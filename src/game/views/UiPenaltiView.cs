/*
 * Init adds one instance of the UiResourceView prefab as a child of the Grid object on every call.
 */
using assets.framework.models.prices;
using Assets.game.stateManager;

namespace Assets.game.views
{
    using UnityEngine;

    public class UiPenaltiView : MonoBehaviour
    {
        public UIGrid Grid;
		public GameObject UiResourceView;
		public void Init(StateManager stateManager, IPrice price)
        {

            NGUITools.AddChild(Grid.gameObject,UiResourceView);
        }

        
    }
}
